/*
 * When the left mouse button is up, this hands every entity carrying Grabbed back to physics. Each
 * rigid body becomes dynamic with zero linear velocity, and then Grabbed is removed from all
 * matched entities.
 */
using ECS;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using Unity.Physics.Aspects;

namespace ECS.Systems
{
    public partial class GrabReleaseSystem : SystemBase
    {
        private EntityQuery grabbedQuery;

        protected override void OnCreate()
        {
            grabbedQuery = GetEntityQuery(typeof(Grabbed));
            // The system runs only while some entity has Grabbed.
            RequireForUpdate<Grabbed>();
        }

        protected override void OnUpdate()
        {

            // While the button is held, grabbed entities are left untouched this frame.
            if (Input.GetMouseButton(0))
            {
                return;
            }

            // 使用 TempJob 显式指定分配器
            var entities = grabbedQuery.ToEntityArray(Allocator.TempJob);

            foreach (var entity in entities)
            {

                var rigidBody = SystemAPI.GetAspect<RigidBodyAspect>(entity);
                rigidBody.IsKinematic = false;
                rigidBody.LinearVelocity = Unity.Mathematics.float3.zero;
            }

            entities.Dispose();

            EntityManager.RemoveComponent<Grabbed>(grabbedQuery);
        }



    }
}
