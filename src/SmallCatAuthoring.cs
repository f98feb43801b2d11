/*
 * Declares ECS data for small cats: a spawner with total and per-frame counts, an AABB zone, a
 * buffer of crowd prefabs, and each cat's laugh score, sprite index and timing.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Rendering;
using Unity.Mathematics;

public struct SmallCatSpawner : IComponentData
{
    public int spawnCount;
    public int maxSpawnCountInFrame;
}
public struct SmallCatZone : IComponentData
{
    public AABB aabb;
}
public struct CrowdPrefab : IBufferElementData
{
    public Entity value;
}
public struct SmallCat : IComponentData
{
    public float LaughScore;
    public int SpriteIndex;
    public double LastSpriteSetTime;
    public double NextEffectRequestTime;
}
