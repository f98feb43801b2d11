/*
 * Declares ECS effect data: alpha-fade start and end times, a lifetime end time, a buffer of
 * effect prefabs, and a request holding a target position.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Rendering;
using Unity.Mathematics;

public struct SpriteAlphaFade : IComponentData
{
    public double startTime;
    public double endTime;
}
public struct LifeTime : IComponentData
{
    public double endTime;
}
public struct LolEffectPrefab : IBufferElementData
{
    public Entity Value;
}
public struct LolEffectRequest : IComponentData
{
    public float3 targetPosition;
}
