/*
 * Destroys each entity whose LifeTime endTime has passed the world's elapsed time, on the main
 * thread because of structural changes; it updates only while some LifeTime exists.
 */
using Unity.Entities;

public partial class LifeTimeSystem : SystemBase
{
    protected override void OnCreate()
    {
        RequireForUpdate<LifeTime>();
    }

    protected override void OnUpdate()
    {
        var time = SystemAPI.Time.ElapsedTime;
        Entities
            .WithStructuralChanges()
            .ForEach((Entity entity, ref LifeTime lifeTime) =>
            {
                // Strict comparison, so an entity whose endTime equals the current time survives
                // until the next frame.
                if (lifeTime.endTime < time)
                {
                    EntityManager.DestroyEntity(entity);
                }
            }).Run();
    }
}
