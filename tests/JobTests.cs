using System.Linq;
using ECS.Systems;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using EnginePhysics = UnityEngine.Physics;

// One class, so tests that set the engine's statics (camera, pointer, play mode) run one at a time.
public class JobTests
{
    readonly World world = new World();
    EntityManager Em => world.EntityManager;

    // The stand-in stores a boxed component under its own type.
    Entity Make(params object[] components)
    {
        var entity = Em.CreateEntity();
        foreach (var component in components)
            Em.AddComponentObject(entity, component);
        return entity;
    }

    T Get<T>(Entity entity) where T : struct, IComponentData => Em.GetComponentData<T>(entity);
    T Single<T>() where T : struct, IComponentData => Get<T>(Em.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).Single());
    string Position(Entity entity) => Get<LocalTransform>(entity).Position.ToString();
    static LocalTransform At(float x, float y, float z) => new LocalTransform { Position = new float3(x, y, z) };

    [Fact]
    public void BakingSetsMassAndSwitchesThePlayModeSimulationOnce()
    {
        Application.isPlaying = true;
        EnginePhysics.simulationMode = SimulationMode.FixedUpdate;
        var collider = new PhysicsCollider { MassProperties = { MassDistribution = { Transform = { pos = new float3(0, 1, 0) }, InertiaTensor = new float3(1, 2, 4) } } };
        var automatic = new RigidbodyBakingData { mass = 2, automaticCenterOfMass = true, automaticInertiaTensor = true };
        var authored = new RigidbodyBakingData { mass = 1, centerOfMass = new float3(0, 0, 3), inertiaTensor = new float3(2), inertiaTensorRotation = quaternion.Euler(0, 0, 1) };
        var bodies = new[] { Make(automatic, collider), Make(automatic with { isKinematic = true }, collider), Make(automatic), Make(authored, collider) };
        world.CreateSystemManaged<RigidbodyBakingSystem>();

        world.Update(0.1f);
        Assert.Equal(SimulationMode.Script, EnginePhysics.simulationMode);
        EnginePhysics.simulationMode = SimulationMode.Update;
        world.Update(0.1f);
        Assert.Equal(SimulationMode.Update, EnginePhysics.simulationMode); // saved once, not again
        world.Dispose();
        Assert.Equal(SimulationMode.FixedUpdate, EnginePhysics.simulationMode);

        string Mass(Entity body) => $"{Get<PhysicsMass>(body).InverseMass:F2} {Get<PhysicsMass>(body).InverseInertia} {Get<PhysicsMass>(body).Transform.pos}";
        Assert.Equal(new[] { "0.50 (0.50, 0.25, 0.12) (0.00, 1.00, 0.00)", "0.00 (0.00, 0.00, 0.00) (0.00, 1.00, 0.00)",
            "0.50 (1.25, 1.25, 1.25) (0.00, 0.00, 0.00)", "1.00 (0.50, 0.50, 0.50) (0.00, 0.00, 3.00)" }, bodies.Select(Mass));
        Assert.Equal(authored.inertiaTensorRotation, Get<PhysicsMass>(bodies[3]).Transform.rot);

        Application.isPlaying = false;
        using var editing = new World();
        editing.EntityManager.AddComponentData(editing.EntityManager.CreateEntity(), automatic);
        editing.CreateSystemManaged<RigidbodyBakingSystem>();
        editing.Update(0.1f);
        Assert.Equal(SimulationMode.FixedUpdate, EnginePhysics.simulationMode);
    }
}
