/*
 * Component data for cats: the last fur-touch time, idle motion settings, and jump start, target
 * and height.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct CatFurStatus : IComponentData
{
    public float LastTouchTime;
}

public struct CatIdle : IComponentData
{
    public float2 startPosition;
    public float speed;
    public float amplitude;
    public bool reverse;
}

public struct CatJump : IComponentData
{
    public float2 startPosition;
    public float2 targetPosition;
    public float jumpHeight;
}
