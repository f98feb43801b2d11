/*
 * Spawns a set number of crowd entities, each from a randomly chosen prefab at a random point
 * inside the zone's bounds. The work is spread over frames with a per-frame cap, and the running
 * count persists across updates. Once the count reaches the spawner's target, the initial spawn
 * stops. The system waits until the prefab buffer, spawner and zone singletons all exist.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

public partial class SmallCatSpawningSystem : SystemBase
{
    private float spawnInterval;
    private bool isInitialSpawn;
    private int spawnCount;

    protected override void OnCreate()
    {
        RequireForUpdate<CrowdPrefab>();
        RequireForUpdate<SmallCatSpawner>();
        RequireForUpdate<SmallCatZone>();
    }

    protected override void OnUpdate()
    {
        if (!isInitialSpawn)
        {
            var spawner = SystemAPI.GetSingleton<SmallCatSpawner>();

            // For example, a target of 10 with a cap of 4 gives 4, 4, then 2 spawns over three
            // frames.
            for (int i = 0; i < spawner.maxSpawnCountInFrame && spawnCount < spawner.spawnCount; i++)
            {
                Spawn();
                spawnCount++;
            }

            if (spawnCount >= spawner.spawnCount)
            {
                isInitialSpawn = true;
            }
        }

        // Counts the 0.1-second timer down by frame time, and resets it once it runs out.
        if (spawnInterval > 0)
        {
            spawnInterval -= SystemAPI.Time.DeltaTime;
            return;
        }

        spawnInterval = 0.1f;
    }

    private void Spawn()
    {
        var zone = SystemAPI.GetSingleton<SmallCatZone>();
        var crowdPrefabBuffer = SystemAPI.GetSingletonBuffer<CrowdPrefab>();

        var randomPos = new float2(UnityEngine.Random.Range(zone.aabb.Min.x, zone.aabb.Max.x),
            UnityEngine.Random.Range(zone.aabb.Min.y, zone.aabb.Max.y));

        var prefab = crowdPrefabBuffer[UnityEngine.Random.Range(0, crowdPrefabBuffer.Length)].value;

        var entity = EntityManager.Instantiate(prefab);
        EntityManager.AddComponent<PhysicsMassOverride>(entity);
        var localTransform = SystemAPI.GetComponentRW<LocalTransform>(entity);

        localTransform.ValueRW.Position = new float3(randomPos.x, randomPos.y, 1);
    }
}
