/*
 * Each frame, destroys entities tagged MustInScreen whose position falls outside a box around the
 * world origin, sized from the main camera's orthographic view plus a margin. Destruction is
 * queued in a command buffer during the query loop and played back afterwards.
 */
using Unity.Assertions;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using Unity.Transforms;
using Unity.Mathematics;

//* 挂在物体上，离开屏幕就销毁 */
public struct MustInScreen : IComponentData { }

/// <summary>
/// * 系统：离开屏幕销毁(MustInScreen组件的物体)
/// </summary>
public partial class DestroyOutOfScreenSystem : SystemBase
{
    protected override void OnCreate()
    {
        base.RequireForUpdate<MustInScreen>();
    }

    //! 容差防止一出画面就销毁
    private float margin = 2;

    protected override void OnUpdate()
    {
        //准备数据
        var camera = Camera.main;
        // Without a main camera there are no bounds, so nothing is destroyed this frame.
        if (camera == null) return;
        Rect v = camera.rect;
        // The box is centred on the origin, not on the camera; for example, orthographicSize 5,
        // aspect 16/9 and a full viewport give extents of about 10.9 and 7.
        AABB r = new AABB()
        {
            Center = float3.zero,
            //北距相机的物体会被释放，现：z轴建议10f
            Extents = new float3(camera.orthographicSize * camera.aspect * v.width, camera.orthographicSize * v.height, 10f) + new float3(margin),
        };

        // The loop only records destruction, because changing the entity structure while iterating
        // the query would invalidate it.
        EntityCommandBuffer ECB = new EntityCommandBuffer(Allocator.TempJob);

        foreach (var (trans, e) in SystemAPI.Query<RefRW<LocalTransform>>().WithAll<MustInScreen>().WithEntityAccess())
        {
            if (!r.Contains(trans.ValueRO.Position))
            {
                ECB.DestroyEntity(e);
            }
        }
        ECB.Playback(EntityManager);
        ECB.Dispose();
    }
}
