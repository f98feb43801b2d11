/*
 * Drives each game system through a fresh World and checks what it does to hand-made entities.
 * Every test builds entities with Make, creates one system with CreateSystemManaged, then steps it
 * with world.Update(dt). Time.time is set by World.Update, so a time asserted later is the sum of
 * the steps taken, for example 0.2 + 0.2 + 0.4 = 0.8. Engine statics such as Camera.main, Input,
 * Application.isPlaying and Physics.simulationMode are set by the test that needs them. Results
 * are read through Get, Single and Position, and positions are compared as two-decimal strings.
 */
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
    /// <summary>
    /// xUnit builds a new JobTests for each test, so each test gets its own World, while the engine
    /// statics carry over from one test to the next.
    /// </summary>
    readonly World world = new World();
    EntityManager Em => world.EntityManager;

    // The stand-in stores a boxed component under its own type.
    Entity Make(params object[] components)
    {
        var entity = Em.CreateEntity();
        // Each argument goes through the same call, whether it is a struct such as LocalTransform
        // or a class such as SpriteRenderer.
        foreach (var component in components)
            Em.AddComponentObject(entity, component);
        return entity;
    }

    T Get<T>(Entity entity) where T : struct, IComponentData => Em.GetComponentData<T>(entity);
    /// <summary>
    /// Enumerable.Single throws unless exactly one entity has T, so this also asserts that the
    /// component is unique.
    /// </summary>
    T Single<T>() where T : struct, IComponentData => Get<T>(Em.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).Single());
    /// <summary>
    /// The float3 text has two decimals, so 1.9589 compares as "1.96".
    /// </summary>
    string Position(Entity entity) => Get<LocalTransform>(entity).Position.ToString();
    static LocalTransform At(float x, float y, float z) => new LocalTransform { Position = new float3(x, y, z) };

    [Fact]
    public void SpawnsTheCrowdAFewCatsAFrameInsideTheZone()
    {
        // With centre (3, 0, 1) and extents (2, 1, 0), spawned x must fall in [1, 5] and y in [-1,
        // 1], with z fixed at 1.
        var zone = new AABB { Center = new float3(3, 0, 1), Extents = new float3(2, 1, 0) };
        var scene = Make(new SmallCatSpawner { spawnCount = 5, maxSpawnCountInFrame = 2 }, new SmallCatZone { aabb = zone });
        var prefab = Make(new Prefab(), new SmallCat(), At(0, 0, 0));
        Em.AddBuffer<CrowdPrefab>(scene).Add(new CrowdPrefab { value = prefab });
        world.CreateSystemManaged<SmallCatSpawningSystem>();
        var cats = Em.CreateEntityQuery(typeof(SmallCat));

        // A spawnCount of 5 at 2 per frame gives running totals 2, 4, 5, 5, so the fourth frame
        // adds nothing. The prefab itself is not counted, even though it carries SmallCat.
        Assert.Equal(new[] { 2, 4, 5, 5 }, Enumerable.Range(0, 4).Select(_ => { world.Update(0.1f); return cats.CalculateEntityCount(); }));
        Assert.All(cats.ToEntityArray(Allocator.Temp), cat => Assert.True(zone.Contains(Get<LocalTransform>(cat).Position) && Em.HasComponent<PhysicsMassOverride>(cat)));
        // Spawned cats get PhysicsMassOverride but the prefab does not, and the prefab stays at
        // the origin.
        Assert.Equal((false, "(0.00, 0.00, 0.00)"), (Em.HasComponent<PhysicsMassOverride>(prefab), Position(prefab)));
    }

    [Fact]
    public void CatsMoveByStateOnlyInsideTheZoneAndNotWhenGrabbed()
    {
        // The zone's extents of 10 put the cat started at x 20 outside it.
        Make(new PhysicsWorldSingleton(), new CrowdSettings(), new SmallCatZone { aabb = new AABB { Extents = new float3(10, 10, 1) } });
        var state = new CatState { StateDuration = 1 };
        var idle = Make(state, new CatIdle { startPosition = new float2(1, 1), speed = 1, amplitude = 2 }, At(0, 0, 0));
        var walk = Make(state, new CatWalk { directionWithSpeed = new float2(2, 0) }, At(0, 0, 1));
        var jump = Make(state, new CatJump { targetPosition = new float2(4, 0), jumpHeight = 1 }, At(0, 0, 1));
        var outside = Make(state, new CatIdle { startPosition = new float2(20, 0) }, At(0, 0, 1));
        var grabbed = Make(state, new CatWalk { directionWithSpeed = new float2(2, 0) }, At(0, 0, 1), new Grabbed());
        world.CreateSystemManaged<CatStateProcessingSystem>();

        // The jump moves halfway from x 0 to target x 4, reaching x 2, at its height of 1. The
        // outside and grabbed cats keep their starting position.
        world.Update(0.5f);

        // Idle 1 + sin(0.5) x 2 up; walk 2 a second x 0.5 s x 3 at mid-state; jump at the top of its arc.
        Assert.Equal(new[] { "(1.00, 1.96, 1.00)", "(3.00, 0.00, 1.00)", "(2.00, 1.00, 1.00)", "(0.00, 0.00, 1.00)", "(0.00, 0.00, 1.00)" },
            new[] { idle, walk, jump, outside, grabbed }.Select(Position));
    }

    [Fact]
    public void SpritesFlipEverySpriteDurationByLaughScore()
    {
        // A LaughScore equal to the 0.5 threshold already counts as laughing, while 0.4 stays
        // idle.
        Make(new CrowdSettings { LaughSpriteAnimationThreshold = 0.5f },
            new CrowdSpriteAnimationData { idleSprite1 = "i1", idleSprite2 = "i2", laughSprite1 = "l1", laughSprite2 = "l2", SpriteDuration = 0.3f });
        var calm = Make(new SmallCat { LaughScore = 0.4f }, new SpriteRenderer());
        var laughing = Make(new SmallCat { LaughScore = 0.5f }, new SpriteRenderer());
        world.CreateSystemManaged<CrowdSpriteAnimationSystem>();
        (string, string) Sprites() => (Em.GetComponentObject<SpriteRenderer>(calm).sprite?.name, Em.GetComponentObject<SpriteRenderer>(laughing).sprite?.name);

        // At 0.2 s no SpriteDuration of 0.3 has passed, so no sprite is assigned yet. At 0.4 s the
        // second sprite of each pair shows, and at 0.8 s the first shows again.
        world.Update(0.2f);
        Assert.Equal((null, null), Sprites());
        world.Update(0.2f);
        Assert.Equal(("i2", "l2"), Sprites());
        world.Update(0.4f);
        Assert.Equal(("i1", "l1"), Sprites());
    }

    [Fact]
    public void LaughPointsDecayAndStopAtZero()
    {
        Make(new CrowdSettings { LaughPointDecreasePerSecond = 2 });
        var cat = Make(new SmallCat { LaughScore = 1 });
        var calm = Make(new SmallCat { LaughScore = 0.1f });
        world.CreateSystemManaged<LaughPointDecreaseSystem>();

        // 2 per second over 0.25 s takes 0.5 off each score: 1 becomes 0.5, and 0.1 stops at 0
        // instead of going negative.
        world.Update(0.25f);

        Assert.Equal((0.5f, 0f), (Get<SmallCat>(cat).LaughScore, Get<SmallCat>(calm).LaughScore));
    }

    [Fact]
    public void DueLaughingCatsRequestOneEffectAndWaitByTheirScore()
    {
        // An empty LolEffectPrefab buffer is enough for this system; no prefab is needed.
        Em.AddBuffer<LolEffectPrefab>(Em.CreateEntity());
        var due = Make(new SmallCat { LaughScore = 2, NextEffectRequestTime = 0.1 }, At(1, 2, 3));
        var barely = Make(new SmallCat { LaughScore = 0.005f, NextEffectRequestTime = 0.1 }, At(0, 0, 0));
        var unstarted = Make(new SmallCat { LaughScore = 2 }, At(0, 0, 0));
        var early = Make(new SmallCat { LaughScore = 2, NextEffectRequestTime = 5 }, At(0, 0, 0));
        world.CreateSystemManaged<LolEffectRequestByLaughPointSystem>();

        // At time 0.5 only the first cat is both due and laughing enough. The cat with a score of
        // 0.005, the one with NextEffectRequestTime 0, and the one due at 5 keep their times and
        // make no request.
        world.Update(0.5f);

        Assert.Equal("(1.00, 2.00, 3.00)", Single<LolEffectRequest>().targetPosition.ToString());
        // The due cat's next request moves to 0.6, which is 0.1 s after the current time.
        Assert.Equal(0.6, Get<SmallCat>(due).NextEffectRequestTime, 6);
        Assert.Equal((0.1, 0.0, 5.0), (Get<SmallCat>(barely).NextEffectRequestTime, Get<SmallCat>(unstarted).NextEffectRequestTime, Get<SmallCat>(early).NextEffectRequestTime));
    }

    [Fact]
    public void EachRequestBecomesOneRisingFadingEffect()
    {
        var request = Make(new LolEffectRequest { targetPosition = new float3(1, 2, 0) });
        world.CreateSystemManaged<CrowdEffectSystem>();
        world.Update(1);
        Assert.True(Em.Exists(request)); // no effect prefabs yet: the system waits

        var prefab = Make(new Prefab(), At(0, 0, 0), new PhysicsVelocity(), new SpriteRenderer());
        Em.AddBuffer<LolEffectPrefab>(Em.CreateEntity()).Add(new LolEffectPrefab { Value = prefab });
        // Time is now 2, so the range 2.5 to 3.3 in the check below means a lifetime of 0.5 to 1.3
        // seconds. The fade covers the last 0.4 s of it.
        world.Update(1);

        Assert.False(Em.Exists(request));
        var effect = Em.CreateEntityQuery(typeof(LifeTime)).ToEntityArray(Allocator.Temp).Single();
        var endTime = Get<LifeTime>(effect).endTime;
        Assert.InRange(endTime, 2.5, 3.3);
        Assert.Equal((endTime - 0.4f, endTime), (Get<SpriteAlphaFade>(effect).startTime, Get<SpriteAlphaFade>(effect).endTime));
        Assert.Equal("(1.00, 2.00, 0.00)", Position(effect));
        Assert.InRange(Get<PhysicsVelocity>(effect).Linear.y, 1, 2);

        // These four requests have the default target, the origin.
        for (var i = 0; i < 4; i++) Make(new LolEffectRequest());
        world.Update(1);
        // tilted by at most 30 degrees about z
        Assert.All(Em.CreateEntityQuery(typeof(LifeTime)).ToEntityArray(Allocator.Temp), e => Assert.InRange(Get<LocalTransform>(e).Rotation.z, -0.26f, 0.26f));
    }

    [Fact]
    public void ExpiredEntitiesAreDestroyed()
    {
        var expired = Make(new LifeTime { endTime = 0.5 });
        var alive = Make(new LifeTime { endTime = 2 });
        world.CreateSystemManaged<LifeTimeSystem>();

        // At time 1, an endTime of 0.5 has passed but 2 has not.
        world.Update(1);

        Assert.Equal((false, true), (Em.Exists(expired), Em.Exists(alive)));
    }

    [Fact]
    public void SpritesFadeOutBetweenStartAndEnd()
    {
        var fading = Make(new SpriteAlphaFade { startTime = 1, endTime = 3 }, new SpriteRenderer());
        var waiting = Make(new SpriteAlphaFade { startTime = 5, endTime = 6 }, new SpriteRenderer { color = new Color(1, 1, 1, 0.7f) });
        world.CreateSystemManaged<SpriteAlphaFadeSystem>();

        // Time 2 is halfway from 1 to 3, so alpha falls from 1 to 0.5. The waiting sprite keeps
        // its own 0.7.
        world.Update(2);

        Assert.Equal((0.5f, 0.7f), (Em.GetComponentObject<SpriteRenderer>(fading).color.a, Em.GetComponentObject<SpriteRenderer>(waiting).color.a));
    }

    [Fact]
    public void EntitiesLeavingTheViewAreDestroyedOnlyWithAMainCamera()
    {
        // Orthographic size 5 at 16:9 plus the margin of 2: half-extents 10.89, 7, 12.
        var inside = Make(new MustInScreen(), At(10.8f, -6.9f, 11.9f));
        var right = Make(new MustInScreen(), At(11, 0, 0));
        var free = Make(At(50, 0, 0));
        world.CreateSystemManaged<DestroyOutOfScreenSystem>();
        // With no main camera the system does nothing, so the entity at x 11 survives.
        Camera.main = null;
        world.Update(1);
        Assert.True(Em.Exists(right));

        Camera.main = new Camera();
        world.Update(1);

        // The entity at x 11 is past 10.89 and is destroyed. The entity without MustInScreen is
        // left alone even at x 50.
        Assert.Equal((true, false, true), (Em.Exists(inside), Em.Exists(right), Em.Exists(free)));
    }

    [Fact]
    public void TheRodFollowsThePointerOnThePlayPlane()
    {
        var rod = Make(new Rod(), At(0, 0, 3));
        Camera.main = new Camera();
        // Through the stub camera, x = (1200/1600·2−1)·5·1.778 ≈ 4.44 and y = (675/900·2−1)·5 =
        // 2.5. The rod keeps neither the pointer's z of 10 nor its own z of 3, and ends at z 0.
        Input.mousePosition = new Vector3(1200, 675, 10);
        world.CreateSystemManaged<RodMovingSystem>();

        world.Update(0.1f);

        Assert.Equal("(4.44, 2.50, 0.00)", Position(rod));
    }

    [Fact]
    public void GrabbedBodiesFollowThePointerLessTheirOffset()
    {
        var body = Make(new Grabbed { offset = new float2(1, 0.5f) }, At(0, 0, 0));
        var cat = Make(new Grabbed(), new SmallCat(), At(0, 0, 0));
        Camera.main = new Camera();
        // x = (1250/1600·2−1)·5·1.778 = 5 and y = (720/900·2−1)·5 = 3.
        Input.mousePosition = new Vector3(1250, 720, 10); // world (5, 3)
        world.CreateSystemManaged<GrabbedMoveSystem>();

        world.Update(0.75f);

        // The offset (1, 0.5) is taken from (5, 3). A cat goes to z 1, and a CatFurStatus records
        // the touch at time 0.75.
        Assert.Equal(("(4.00, 2.50, 0.00)", "(5.00, 3.00, 1.00)"), (Position(body), Position(cat)));
        Assert.Equal(0.75f, Single<CatFurStatus>().LastTouchTime);
    }

    [Fact]
    public void BodiesAreReleasedOnlyWhenTheButtonIsUp()
    {
        var body = Make(new Grabbed(), new PhysicsMassOverride { IsKinematic = 1 }, new PhysicsVelocity { Linear = new float3(1, 1, 0) });
        world.CreateSystemManaged<GrabReleaseSystem>();
        Input.mouseButtons[0] = true;
        world.Update(0.1f);
        Assert.True(Em.HasComponent<Grabbed>(body));

        Input.mouseButtons[0] = false;
        world.Update(0.1f);

        // Release removes Grabbed, sets IsKinematic back to 0 and zeroes the linear velocity.
        Assert.Equal((false, 0, "(0.00, 0.00, 0.00)"), (Em.HasComponent<Grabbed>(body), (int)Get<PhysicsMassOverride>(body).IsKinematic, Get<PhysicsVelocity>(body).Linear.ToString()));
    }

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

        // The first play-mode update switches the engine to Script mode. Dispose restores the
        // FixedUpdate seen before the switch, not the Update set in between.
        world.Update(0.1f);
        Assert.Equal(SimulationMode.Script, EnginePhysics.simulationMode);
        EnginePhysics.simulationMode = SimulationMode.Update;
        world.Update(0.1f);
        Assert.Equal(SimulationMode.Update, EnginePhysics.simulationMode); // saved once, not again
        world.Dispose();
        Assert.Equal(SimulationMode.FixedUpdate, EnginePhysics.simulationMode);

        string Mass(Entity body) => $"{Get<PhysicsMass>(body).InverseMass:F2} {Get<PhysicsMass>(body).InverseInertia} {Get<PhysicsMass>(body).Transform.pos}";
        // Mass 2 gives an inverse mass of 0.5, and with the collider's tensor (1, 2, 4) the
        // inverse inertia is 1/(2·1), 1/(2·2), 1/(2·4). The kinematic body gets all zeros but
        // keeps the collider's centre (0, 1, 0). Without a collider the centre stays at the origin
        // and the inverse inertia is 1.25 on each axis. The authored body uses its own centre, its
        // own tensor 2 and its own rotation.
        Assert.Equal(new[] { "0.50 (0.50, 0.25, 0.12) (0.00, 1.00, 0.00)", "0.00 (0.00, 0.00, 0.00) (0.00, 1.00, 0.00)",
            "0.50 (1.25, 1.25, 1.25) (0.00, 0.00, 0.00)", "1.00 (0.50, 0.50, 0.50) (0.00, 0.00, 3.00)" }, bodies.Select(Mass));
        Assert.Equal(authored.inertiaTensorRotation, Get<PhysicsMass>(bodies[3]).Transform.rot);

        // Outside play mode, baking leaves the simulation mode as it was.
        Application.isPlaying = false;
        using var editing = new World();
        editing.EntityManager.AddComponentData(editing.EntityManager.CreateEntity(), automatic);
        editing.CreateSystemManaged<RigidbodyBakingSystem>();
        editing.Update(0.1f);
        Assert.Equal(SimulationMode.FixedUpdate, EnginePhysics.simulationMode);
    }
}
