/*
 * Declares ECS data for a grab offset, a buffer of fur prefab entities, and a spawner with total
 * and per-frame spawn counts.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Rendering;
using Unity.Mathematics;

public struct Grabbed : IComponentData
{
    public float2 offset;
}
public struct FurPrefab : IBufferElementData
{
    public Entity value;
}
public struct FurSpawner : IComponentData
{
    public int spawnCount;
    public int maxSpawnCountInFrame;
}
