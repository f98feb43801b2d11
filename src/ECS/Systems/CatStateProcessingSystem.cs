/*
 * Moves cat entities each frame according to the state component they carry (CatIdle, CatWalk or
 * CatJump), skipping any tagged Grabbed. Each pass measures time since CatState.StateStartTime,
 * computes a candidate position with z fixed at 1, and writes it only if it lies inside the
 * SmallCatZone bounding box; otherwise the cat keeps its previous position.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace ECS.Systems
{
    public partial class CatStateProcessingSystem : SystemBase
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            // These requirements keep OnUpdate from running until the singletons exist, so the
            // GetSingleton calls there do not fail.
            RequireForUpdate<PhysicsWorldSingleton>();
            RequireForUpdate<SmallCatZone>();
            RequireForUpdate<CrowdSettings>();
        }

        protected override void OnUpdate()
        {
            var zone = SystemAPI.GetSingleton<SmallCatZone>();
            SystemAPI.GetSingleton<CrowdSettings>();

            // Idle: bob vertically around the start position
            foreach (var (state, idle, transform, _) in SystemAPI
                         .Query<CatState, CatIdle, RefRW<LocalTransform>>()
                         .WithNone<Grabbed>()
                         .WithEntityAccess())
            {
                double elapsed = SystemAPI.Time.ElapsedTime - state.StateStartTime;
                // The sine offset starts at zero, so at elapsed 0 the cat sits exactly on
                // startPosition; reverse flips whether it rises or sinks first.
                float2 position2D = idle.startPosition + new float2(0f,
                    math.sin((float)elapsed * idle.speed) * idle.amplitude * (idle.reverse ? -1 : 1));
                float3 position = new float3(position2D.x, position2D.y, 1f);

                if (zone.aabb.Contains(position))
                {
                    transform.ValueRW.Position = position;
                }
            }

            // Walk: move along the direction, faster in the middle of the state
            foreach (var (state, walk, transform, _) in SystemAPI
                         .Query<CatState, CatWalk, RefRW<LocalTransform>>()
                         .WithNone<Grabbed>()
                         .WithEntityAccess())
            {
                float elapsed = (float)(SystemAPI.Time.ElapsedTime - state.StateStartTime);
                float duration = state.StateDuration;
                // With t = elapsed/duration, the factor is 1 at t = 0, peaks at 3 at t = 0.5 (sin
                // of π/2), and returns to 1 at t = 1; math.lerp does not clamp t.
                float speedFactor = 1f + math.sin(math.lerp(0f, math.PI, elapsed / duration)) * 2f;
                float2 step = walk.directionWithSpeed * SystemAPI.Time.DeltaTime * speedFactor;
                float3 newPosition = transform.ValueRW.Position + new float3(step, 0f);
                // Forcing z to 1 keeps depth constant, as the other states do, before the zone
                // check.
                newPosition.z = 1f;

                if (zone.aabb.Contains(newPosition))
                {
                    transform.ValueRW.Position = newPosition;
                }
            }

            // Jump: arc from the start position to the target position
            foreach (var (state, jump, transform, _) in SystemAPI
                         .Query<CatState, CatJump, RefRW<LocalTransform>>()
                         .WithNone<Grabbed>()
                         .WithEntityAccess())
            {
                float elapsed = (float)(SystemAPI.Time.ElapsedTime - state.StateStartTime);
                float x = math.lerp(jump.startPosition.x, jump.targetPosition.x, elapsed / state.StateDuration);
                // The height peaks at jumpHeight above the start when t = 0.5 and returns to
                // startPosition.y at t = 1, so the target's y is not used.
                float y = jump.startPosition.y + jump.jumpHeight * math.sin(math.lerp(0f, math.PI, elapsed / state.StateDuration));
                float3 position = new float3(x, y, 1f);

                if (zone.aabb.Contains(position))
                {
                    transform.ValueRW.Position = position;
                }
            }
        }
    }
}
