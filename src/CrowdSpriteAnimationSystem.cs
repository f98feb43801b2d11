/*
 * Alternates each SmallCat's sprite between two frames each time SpriteDuration has passed since
 * its last change. It uses laugh frames when LaughScore reaches the threshold and idle frames
 * otherwise. Frames are loaded from Resources by names held in the CrowdSpriteAnimationData
 * singleton. SpriteIndex and LastSpriteSetTime on each cat carry the frame and timing state
 * between updates.
 */
using Unity.Entities;

public partial class CrowdSpriteAnimationSystem : SystemBase
{
  protected override void OnCreate()
  {
    base.OnCreate();
    RequireForUpdate<CrowdSettings>();
    RequireForUpdate<CrowdSpriteAnimationData>();
  }

  protected override void OnUpdate()
  {
    var crowdSettings = SystemAPI.GetSingleton<CrowdSettings>();
    var crowdSpriteAnimationData = SystemAPI.GetSingleton<CrowdSpriteAnimationData>();
    foreach (var (smallCat, entity) in SystemAPI
                 .Query<RefRW<SmallCat>>()
                 .WithEntityAccess())
    {
      
      // The double elapsed time is narrowed to float after subtracting, which keeps the difference
      // precise.
      var deltaTime = (float) (CheckedStateRef.WorldUnmanaged.Time.ElapsedTime - smallCat.ValueRO.LastSpriteSetTime);
      var spriteRenderer = base.EntityManager.GetComponentObject<UnityEngine.SpriteRenderer>(entity);
      if (deltaTime > crowdSpriteAnimationData.SpriteDuration)
      {
        // Index 0 switches to frame 2 and index 1 switches to frame 1. Laugh or idle is chosen
        // again at every flip, so a cat can change state mid-cycle.
        if (smallCat.ValueRO.SpriteIndex == 0)
        {
       // A score equal to the threshold already counts as laughing.
       if (smallCat.ValueRO.LaughScore >= crowdSettings.LaughSpriteAnimationThreshold)
          {
            spriteRenderer.sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(crowdSpriteAnimationData.laughSprite2.ToString());
          }
          else
          {
            spriteRenderer.sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(crowdSpriteAnimationData.idleSprite2.ToString());
          }
          smallCat.ValueRW.SpriteIndex = 1;
        }
        else
        {
          if (smallCat.ValueRO.LaughScore >= crowdSettings.LaughSpriteAnimationThreshold)
          {
            spriteRenderer.sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(crowdSpriteAnimationData.laughSprite1.ToString());
          }
          else
          {
            spriteRenderer.sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(crowdSpriteAnimationData.idleSprite1.ToString());
          }
          smallCat.ValueRW.SpriteIndex = 0;
        }
        // The timer restarts at the current time, so any overshoot past SpriteDuration is dropped
        // rather than carried over.
        smallCat.ValueRW.LastSpriteSetTime = CheckedStateRef.WorldUnmanaged.Time.ElapsedTime;

      }
    }
  }
}
