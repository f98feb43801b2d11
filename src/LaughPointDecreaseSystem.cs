/*
 * Each frame, drains every SmallCat's LaughScore at the per-second rate from the CrowdSettings
 * singleton, scaled by frame time; the system waits until that singleton exists.
 */
using Unity.Entities;
using Unity.Mathematics;

public partial class LaughPointDecreaseSystem : SystemBase
{
    protected override void OnCreate()
    {
        RequireForUpdate<CrowdSettings>();
    }

    protected override void OnUpdate()
    {
        var settings = SystemAPI.GetSingleton<CrowdSettings>();
        foreach (var cat in SystemAPI.Query<RefRW<SmallCat>>())
        {
            // Clamped at zero: a score of 0.3, rate 10 and a 0.05 s frame gives -0.2, which is
            // stored as 0.
            cat.ValueRW.LaughScore = math.max(0f, cat.ValueRO.LaughScore - settings.LaughPointDecreasePerSecond * SystemAPI.Time.DeltaTime);
        }
    }
}
