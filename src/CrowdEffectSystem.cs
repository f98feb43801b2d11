/*
 * For each LolEffectRequest entity, this spawns one prefab picked at random from the singleton
 * LolEffectPrefab buffer at the request's target position, with a random tilt, lifetime, fade
 * window and upward drift, then deletes every request. The spawns are queued in a temporary
 * command buffer and played back before the requests are destroyed.
 */
using Unity.Entities;
using Unity.Transforms;
using Random = Unity.Mathematics.Random;

public partial class CrowdEffectSystem : SystemBase
{
  private EntityQuery requestQuery;

  protected override void OnCreate()
  {
    // Kept so every request can be destroyed in one call after playback.
    requestQuery = GetEntityQuery(typeof(LolEffectRequest));
    RequireForUpdate<LolEffectPrefab>();
    RequireForUpdate<LolEffectRequest>();
  }

  protected override void OnUpdate()
  {
    	var lolPrefabBuffer = SystemAPI.GetSingletonBuffer<LolEffectPrefab>();

    	using var ecb = new EntityCommandBuffer(Unity.Collections.Allocator.Temp);
			var time = CheckedStateRef.WorldUnmanaged.Time.ElapsedTime;

				  foreach (var request in SystemAPI
                      .Query<LolEffectRequest>())
			 {
				  // The integer overload excludes the upper bound, so the index runs from 0 to
				  // Length - 1.
				  var prefabIndex = UnityEngine.Random.Range(0, lolPrefabBuffer.Length);
					var e = ecb.Instantiate(lolPrefabBuffer[prefabIndex].Value);
					// The integer Range gives whole degrees from -30 to 29, applied as a roll
					// about Z.
					ecb.SetComponent(e, LocalTransform
						.FromPositionRotation(request.targetPosition,
							Unity.Mathematics.quaternion.Euler(0, 0, Unity.Mathematics.math.radians(UnityEngine.Random.Range(-30, 30)))));

					var endTime = time + UnityEngine.Random.Range(0.5f, 1.3f);
					ecb.AddComponent(e, new LifeTime { endTime = endTime });
					// add sprite fade component
					ecb.AddComponent(e, new SpriteAlphaFade { startTime = endTime-0.4f, endTime = endTime });
                    

                    ecb.SetComponent(e, new Unity.Physics.PhysicsVelocity
                    {
                        Linear = new Unity.Mathematics.float3(UnityEngine.Random.Range(-0.15f, 0.15f), UnityEngine.Random.Range(1f, 2f), 0),
                    });
            }
			ecb.Playback(EntityManager);
			EntityManager.DestroyEntity(requestQuery);
    }
}
