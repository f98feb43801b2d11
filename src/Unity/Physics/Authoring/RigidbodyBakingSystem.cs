/*
 * Turns each entity's RigidbodyBakingData into a PhysicsMass during baking, and runs after
 * collider baking so it can reuse the baked collider's mass properties. OnUpdate queries the
 * bodies, builds each mass through CreatePhysicsMass, and adds the results through a temporary
 * command buffer that is played back after the loop. In play mode, the first update that bakes any
 * body saves the engine's simulation mode and switches it to Script. OnDestroy puts the saved mode
 * back.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics.Authoring;
using UnityEngine;
using BoxCollider = Unity.Physics.BoxCollider;
using Material = Unity.Physics.Material;

namespace Unity.Physics.Authoring
{
    [RequireMatchingQueriesForUpdate]
    [WorldSystemFilter(WorldSystemFilterFlags.BakingSystem, WorldSystemFilterFlags.Default)]
    [UpdateAfter(typeof(EndColliderBakingSystem))]
    public partial class RigidbodyBakingSystem : SystemBase
    {
        bool m_ProcessSimulationModeChange;
        SimulationMode m_SavedSimulationMode = k_InvalidSimulationMode;
        /// <summary>
        /// Sentinel meaning no simulation mode has been saved yet.
        /// </summary>
        static SimulationMode k_InvalidSimulationMode = (SimulationMode)(-1);

        /// <summary>Creates physics mass properties for entity.</summary>
        PhysicsMass CreatePhysicsMass(in RigidbodyBakingData inBodyData, in MassProperties inMassProperties)
        {
            var finalMassProperties = inMassProperties;
            // The center-of-mass override replaces only the position. A manual inertia tensor also
            // replaces the rotation, so the two overrides work independently.
            if (!inBodyData.automaticCenterOfMass)
            {
                finalMassProperties.MassDistribution.Transform.pos = inBodyData.centerOfMass;
            }

            if (!inBodyData.automaticInertiaTensor)
            {
                finalMassProperties.MassDistribution.InertiaTensor = inBodyData.inertiaTensor;
                finalMassProperties.MassDistribution.Transform.rot = inBodyData.inertiaTensorRotation;
            }

            // A kinematic mass is built without inBodyData.mass, while a dynamic one uses it.
            return inBodyData.isKinematic ?
                PhysicsMass.CreateKinematic(finalMassProperties) :
                PhysicsMass.CreateDynamic(finalMassProperties, inBodyData.mass);
        }

        [UnityEngine.Scripting.Preserve]
        protected override void OnCreate()
        {
            // This is read only once, so baking outside play mode never changes the engine's
            // simulation mode.
            m_ProcessSimulationModeChange = Application.isPlaying;
        }

        [UnityEngine.Scripting.Preserve]
        protected override void OnDestroy()
        {
            // Restores the mode only if one was saved, and resetting to the sentinel makes a
            // second call do nothing.
            if (m_SavedSimulationMode != k_InvalidSimulationMode)
            {
                UnityEngine.Physics.simulationMode = m_SavedSimulationMode;
                m_SavedSimulationMode = k_InvalidSimulationMode;
            }
        }

        protected override void OnUpdate()
        {
            var bakedAny = false;
            // The components are added through the buffer because structural changes are not
            // allowed while the query is being iterated.
            using var ecb = new EntityCommandBuffer(Unity.Collections.Allocator.Temp);
            foreach (var (bodyData, entity) in SystemAPI.Query<RigidbodyBakingData>().WithEntityAccess())
            {
                // Colliders are baked before this system; a body without one gets a unit sphere's mass.
                var massProperties = EntityManager.HasComponent<PhysicsCollider>(entity) ?
                    EntityManager.GetComponentData<PhysicsCollider>(entity).MassProperties :
                    MassProperties.UnitSphere;
                ecb.AddComponent(entity, CreatePhysicsMass(bodyData, massProperties));
                bakedAny = true;
            }
            ecb.Playback(EntityManager);

            // In play mode the engine's simulation mode is saved once and set to Script; OnDestroy
            // restores it.
            if (bakedAny && m_ProcessSimulationModeChange && m_SavedSimulationMode == k_InvalidSimulationMode)
            {
                m_SavedSimulationMode = UnityEngine.Physics.simulationMode;
                UnityEngine.Physics.simulationMode = SimulationMode.Script;
            }
        }
    }
}
