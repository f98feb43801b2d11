/*
 * While any entity has Grabbed, this pins each one to the mouse cursor every frame, at the
 * cursor's world point minus the offset stored in Grabbed. Entities with SmallCat are placed at
 * depth 1 and all others at depth 0. Whenever at least one entity moved this frame, the current
 * time is written to the CatFurStatus singleton, which this system creates itself.
 */
using ECS;
using UnityEngine;
using Unity.Entities;
using ECS.Systems;
using Unity.Transforms;

namespace ECS.Systems
{
    public partial class GrabbedMoveSystem : SystemBase
    {
        protected override void OnCreate()
        {
            RequireForUpdate<Grabbed>();
            // Created here so that GetSingleton in OnUpdate finds exactly one instance.
            EntityManager.CreateSingleton<CatFurStatus>();
        }

        protected override void OnUpdate()
        {

            bool touched = false;

            foreach (var (grabbed, transform, entity) in SystemAPI.Query<Grabbed, RefRW<LocalTransform>>().WithNone<SmallCat>().WithEntityAccess())
            {
                var offset = grabbed.offset;

                var mouseScreen = Input.mousePosition;
                var mouseWorld = Camera.main.ScreenToWorldPoint(mouseScreen);

                mouseWorld.x -= offset.x;
                mouseWorld.y -= offset.y;
                mouseWorld.z = 0;

                transform.ValueRW.Position = mouseWorld;

                touched = true;
            }

            // 小猫
            foreach (var (grabbed, transform, entity) in SystemAPI.Query<Grabbed, RefRW<LocalTransform>>().WithAll<SmallCat>().WithEntityAccess())
            {
                var offset = grabbed.offset;

                var mouseScreen = Input.mousePosition;
                var mouseWorld = Camera.main.ScreenToWorldPoint(mouseScreen);

                mouseWorld.x -= offset.x;
                mouseWorld.y -= offset.y;
                // A z of 1 instead of 0 keeps small cats on a separate depth from other grabbed
                // entities.
                mouseWorld.z = 1f;

                transform.ValueRW.Position = mouseWorld;

                touched = true;
            }




            if (touched)
            {
                var status = SystemAPI.GetSingleton<CatFurStatus>();
                status.LastTouchTime = UnityEngine.Time.time; // 记录摸毛时间
                SystemAPI.SetSingleton(status);
            }
        }
    }
}
