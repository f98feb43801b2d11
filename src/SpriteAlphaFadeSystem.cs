/*
 * Fades each SpriteAlphaFade entity's SpriteRenderer alpha linearly from 1 at startTime to 0 at
 * endTime, using elapsed world time every frame.
 */
using Unity.Entities;
using UnityEngine;

public partial class SpriteAlphaFadeSystem : SystemBase
{
    protected override void OnUpdate()
    {
        foreach (var (spriteAlphaFade, entity) in SystemAPI.Query<SpriteAlphaFade>().WithEntityAccess())
        {
            var nowTime = SystemAPI.Time.ElapsedTime;
            var alpha = 1f;
            if (nowTime > spriteAlphaFade.startTime)
            {
                var spriteRenderer = this.EntityManager.GetComponentObject<SpriteRenderer>(entity);
                // For example, start 2, end 4 and now 3 give (4 - 3) / (4 - 2) = 0.5.
                alpha = (float)(spriteAlphaFade.endTime - nowTime) / (float)(spriteAlphaFade.endTime - spriteAlphaFade.startTime);
                var color = spriteRenderer.color;
                color.a = alpha;

                spriteRenderer.color = color;
            }
        }
    }
}
