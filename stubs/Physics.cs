// Stand-in for the Unity.Transforms and Unity.Physics packages: the components and mass helpers
// that the game touches. There is no physics simulation.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;

        public static LocalTransform FromPositionRotation(float3 position, quaternion rotation) =>
            new LocalTransform { Position = position, Rotation = rotation };
    }
}

namespace Unity.Physics
{
    public struct PhysicsVelocity : IComponentData
    {
        public float3 Linear;
    }

    public struct PhysicsWorldSingleton : IComponentData { }

    public struct PhysicsMassOverride : IComponentData
    {
        public byte IsKinematic;
    }

    public struct MassDistribution
    {
        public RigidTransform Transform;
        public float3 InertiaTensor;
    }

    /// <summary>Mass properties for a unit mass.</summary>
    public struct MassProperties
    {
        public MassDistribution MassDistribution;

        /// <summary>A solid sphere of radius 1: inertia 2/5 on each axis, centred, unrotated.</summary>
        public static readonly MassProperties UnitSphere = new MassProperties
        {
            MassDistribution = { Transform = { rot = quaternion.Euler(0, 0, 0) }, InertiaTensor = new float3(0.4f) },
        };
    }

    public struct PhysicsMass : IComponentData
    {
        public RigidTransform Transform;
        public float InverseMass;
        public float3 InverseInertia;

        public static PhysicsMass CreateDynamic(MassProperties massProperties, float mass)
        {
            var inertia = massProperties.MassDistribution.InertiaTensor;
            return new PhysicsMass
            {
                Transform = massProperties.MassDistribution.Transform,
                InverseMass = 1 / mass,
                InverseInertia = new float3(1 / (inertia.x * mass), 1 / (inertia.y * mass), 1 / (inertia.z * mass)),
            };
        }

        /// <summary>Infinite mass and inertia: inverse mass and inertia stay zero.</summary>
        public static PhysicsMass CreateKinematic(MassProperties massProperties) =>
            new PhysicsMass { Transform = massProperties.MassDistribution.Transform };
    }

    /// <summary>The baked collider; only its mass properties are kept here.</summary>
    public struct PhysicsCollider : IComponentData
    {
        public MassProperties MassProperties;
    }

    /// <summary>Only the target of an alias in the game.</summary>
    public struct BoxCollider { }

    /// <summary>Only the target of an alias in the game.</summary>
    public struct Material { }
}

namespace Unity.Physics.Aspects
{
    /// <summary>Sets a body's kinematic flag (its PhysicsMassOverride) and its linear velocity.</summary>
    public readonly struct RigidBodyAspect
    {
        readonly EntityManager entityManager;
        readonly Entity entity;

        public RigidBodyAspect(EntityManager entityManager, Entity entity) => (this.entityManager, this.entity) = (entityManager, entity);

        public bool IsKinematic
        {
            set => entityManager.SetComponentData(entity, new PhysicsMassOverride { IsKinematic = (byte)(value ? 1 : 0) });
        }

        public float3 LinearVelocity
        {
            set => entityManager.SetComponentData(entity, new PhysicsVelocity { Linear = value });
        }
    }
}

namespace Unity.Physics.Authoring
{
    /// <summary>What a Rigidbody authors, as the baking systems read it.</summary>
    public struct RigidbodyBakingData : IComponentData
    {
        public bool isKinematic;
        public float mass;
        public bool automaticCenterOfMass;
        public float3 centerOfMass;
        public bool automaticInertiaTensor;
        public float3 inertiaTensor;
        public quaternion inertiaTensorRotation;
    }

    /// <summary>Marks where collider baking ends; colliders come ready-made here.</summary>
    public class EndColliderBakingSystem : SystemBase
    {
        protected override void OnUpdate() { }
    }
}
