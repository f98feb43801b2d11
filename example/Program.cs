// Plays the engine's part: the scene's entities, every system of the game in one world, the
// pointer and the frames; prints what the systems did.
using System;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;
using Unity.Transforms;
using UnityEngine;

// Set before the world and its systems exist, so every OnCreate and every frame already sees it as
// true.
Application.isPlaying = true;
// GrabbedMoveSystem turns the pointer into a world position through Camera.main, so a camera must
// exist before the first grab at frame 8.
Camera.main = new Camera();
var world = new World();
var em = world.EntityManager;

// One entity carries every settings singleton. SystemAPI.GetSingleton finds its entity with
// Single(), so each of these types must sit on exactly one entity.
var scene = em.CreateEntity(typeof(PhysicsWorldSingleton));
em.AddComponentData(scene, new CrowdSettings { LaughSpriteAnimationThreshold = 0.5f, LaughPointDecreasePerSecond = 0.25f });
em.AddComponentData(scene, new CrowdSpriteAnimationData { idleSprite1 = "idle1", idleSprite2 = "idle2", laughSprite1 = "laugh1", laughSprite2 = "laugh2", SpriteDuration = 0.25f });
em.AddComponentData(scene, new SmallCatSpawner { spawnCount = 30, maxSpawnCountInFrame = 10 });
// Center stays at zero, so AABB.Contains accepts x from -20 to 20, y from -3 to 3 and z from -1 to
// 1.
em.AddComponentData(scene, new SmallCatZone { aabb = new AABB { Extents = new float3(20, 3, 1) } });
// There is one prefab per cat state. The frame line tells the watched cat's state from whether it
// carries CatIdle, CatWalk or CatJump.
var crowd = em.AddBuffer<CrowdPrefab>(scene);
crowd.Add(new CrowdPrefab { value = Cat(new CatIdle { speed = 4, amplitude = 0.5f }) });
crowd.Add(new CrowdPrefab { value = Cat(new CatWalk { directionWithSpeed = new float2(0.5f, 0) }) });
crowd.Add(new CrowdPrefab { value = Cat(new CatJump { startPosition = new float2(-2, 0), targetPosition = new float2(2, 0), jumpHeight = 1 }) });
// The Prefab tag keeps this template out of every query, and EntityManager.Instantiate leaves the
// tag off its copies.
var lol = em.CreateEntity(typeof(Prefab), typeof(LocalTransform), typeof(PhysicsVelocity));
em.AddComponentObject(lol, new SpriteRenderer());
em.AddBuffer<LolEffectPrefab>(scene).Add(new LolEffectPrefab { Value = lol });
var rod = em.CreateEntity(typeof(Rod), typeof(LocalTransform));

// Builds a cat template. NextEffectRequestTime starts at 0.1 rather than 0 because
// LolEffectRequestByLaughPointSystem skips a cat whose time is 0. With LaughScore 1, each later
// request comes 0.2 / 1 = 0.2 s after the last.
Entity Cat<TState>(TState state) where TState : struct, IComponentData
{
    var cat = em.CreateEntity(typeof(Prefab), typeof(LocalTransform), typeof(PhysicsVelocity), typeof(MustInScreen));
    em.AddComponentData(cat, new SmallCat { LaughScore = 1, NextEffectRequestTime = 0.1 });
    em.AddComponentData(cat, new CatState { StateDuration = 3 });
    em.AddComponentData(cat, state);
    em.AddComponentData(cat, new RigidbodyBakingData { mass = 2, automaticCenterOfMass = true, automaticInertiaTensor = true });
    em.AddComponentData(cat, new PhysicsCollider { MassProperties = MassProperties.UnitSphere });
    em.AddComponentObject(cat, new SpriteRenderer());
    return cat;
}

// Every system of the game, as the engine finds them.
foreach (var type in typeof(SmallCat).Assembly.GetTypes()
             .Where(t => t.IsSubclassOf(typeof(SystemBase)) && !t.IsAbstract).OrderBy(t => t.Name, StringComparer.Ordinal))
    world.CreateSystemManaged(type);

Console.WriteLine($"30 cats spawn, 10 a frame, in a zone wider than the view: those outside are destroyed. Simulation mode: {UnityEngine.Physics.simulationMode}");
var cats = em.CreateEntityQuery(typeof(SmallCat));
var effects = em.CreateEntityQuery(typeof(LifeTime));
var requests = em.CreateEntityQuery(typeof(LolEffectRequest));
// default is Entity(0), and EntityManager numbers entities from 1, so this never names a real
// entity before frame 4.
Entity watched = default;
// There are thirty frames of 0.1 s each. World.Update adds the step before the systems run, so
// ElapsedTime goes 0.1, 0.2, ... up to 3.0.
for (var frame = 1; frame <= 30; frame++)
{
    // The pointer moves 20 pixels right each frame, from x = 620 at frame 1 to x = 1200 at frame
    // 30.
    Input.mousePosition = new Vector3(600 + 20 * frame, 500, 10);
    Input.mouseButtons[0] = frame >= 8 && frame < 12;
    if (frame == 8)
    {
        // As the part of the game that picks the body under the pointer would.
        em.AddComponentData(watched, new Grabbed { offset = new float2(0.5f, 0) });
        // The cat must already carry PhysicsMassOverride, or SetComponentData throws.
        em.SetComponentData(watched, new PhysicsMassOverride { IsKinematic = 1 });
    }
    world.Update(0.1f);
    // The cat is picked after frame 4's update, as the first one within 6 units of x = 0. First
    // throws if no cat is there.
    if (frame == 4)
        watched = cats.ToEntityArray(Allocator.Temp).First(c => Math.Abs(em.GetComponentData<LocalTransform>(c).Position.x) < 6);

    var line = $"t={world.Time.ElapsedTime:F1} cats {cats.CalculateEntityCount()}";
    if (watched != default)
    {
        var state = em.HasComponent<CatIdle>(watched) ? "idle" : em.HasComponent<CatWalk>(watched) ? "walk" : "jump";
        var grabbed = em.HasComponent<Grabbed>(watched) ? " grabbed" : "";
        line += $" | {state} cat{grabbed} at {em.GetComponentData<LocalTransform>(watched).Position}, sprite {em.GetComponentObject<SpriteRenderer>(watched).sprite?.name}, laugh {em.GetComponentData<SmallCat>(watched).LaughScore:F3}";
    }
    line += $" | LOL requests {requests.CalculateEntityCount()}, effects {effects.CalculateEntityCount()}";
    var effect = effects.ToEntityArray(Allocator.Temp).FirstOrDefault();
    if (effect != default)
        line += $", one at alpha {em.GetComponentObject<SpriteRenderer>(effect).color.a:F2} rising {em.GetComponentData<PhysicsVelocity>(effect).Linear.y:F2}";
    Console.WriteLine($"{line} | rod {em.GetComponentData<LocalTransform>(rod).Position}");
    // Frame 12 is the first update with the button up, so this line shows the cat just after
    // release.
    if (frame == 12)
    {
        // Single throws unless exactly one CatFurStatus exists. GrabbedMoveSystem creates it once,
        // in OnCreate.
        var touched = em.GetComponentData<CatFurStatus>(em.CreateEntityQuery(typeof(CatFurStatus)).ToEntityArray(Allocator.Temp).Single());
        Console.WriteLine($"released: kinematic {em.GetComponentData<PhysicsMassOverride>(watched).IsKinematic}, velocity {em.GetComponentData<PhysicsVelocity>(watched).Linear}, last touched at {touched.LastTouchTime:F1}s");
    }
}

// The watched cat must carry a PhysicsMass by now, or GetComponentData fails on the missing
// component.
var mass = em.GetComponentData<PhysicsMass>(watched);
Console.WriteLine($"baked mass of the cat: inverse mass {mass.InverseMass}, inverse inertia {mass.InverseInertia}; simulation mode: {UnityEngine.Physics.simulationMode}");
world.Dispose();
Console.WriteLine($"simulation mode once the world is disposed: {UnityEngine.Physics.simulationMode}");
