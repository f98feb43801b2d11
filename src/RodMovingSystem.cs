/*
 * Every frame, snaps each Rod-tagged entity to the mouse cursor's world position on the z = 0
 * plane.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

public struct Rod : IComponentData { }

public partial class RodMovingSystem : SystemBase
{
    protected override void OnCreate()
    {
        base.OnCreate();
        this.RequireForUpdate<Rod>();
    }

    protected override void OnUpdate()
    {
        foreach (var localTransform in SystemAPI.Query<RefRW<LocalTransform>>().WithAll<Rod>())
        {
            var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Drops the camera-derived depth so rods stay on the z = 0 plane.
            mousePos.z = 0;
            localTransform.ValueRW.Position = mousePos;
        }
    }
}
