/*
 * Declares the cat behaviour states, plus ECS components for a walk velocity and for the current
 * state's start time and duration.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Random = Unity.Mathematics.Random;

public enum CatStateType
{
    Unknown,
    Ready,
    Stop,
    Idle,
    Walk,
    Jump,
}
public struct CatWalk : IComponentData
{
    public float2 directionWithSpeed;
}
public struct CatState : IComponentData
{
    public double StateStartTime;
    public float StateDuration;
}
