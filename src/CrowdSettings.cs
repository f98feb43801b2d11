/*
 * Holds crowd tuning as one ECS component: thresholds for infecting, being infected and the laugh
 * animation, a laugh decay rate, and float2 ranges for idle and move behaviour.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Rendering;
using Unity.Mathematics;

public struct CrowdSettings : IComponentData
{
    public float CanInfectThreshold;
    public float BeInfectedThreshold;
    public float LaughSpriteAnimationThreshold;
    public float LaughPointDecreasePerSecond;
    public float2 IdleStatusSpeedRange;
    public float2 IdleStatusAmplitudeRange;
    public float2 IdleStatusDurationRange;
    public float2 MoveStatusSpeedRange;
    public float2 MoveStatusDurationRange;
}
