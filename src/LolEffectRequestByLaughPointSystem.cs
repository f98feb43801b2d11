using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;

/// <summary>
/// 스몰캣 하나당 매 프레임 LaughScore에 반비례한 요청 주기를 갖고
/// 축제 반응 요청(LolEffectRequest)을 생성함
/// </summary>
public partial class LolEffectRequestByLaughPointSystem : SystemBase
{
    EntityArchetype effectReqArcheType;

    protected override void OnCreate()
    {
        // 프리팹, 스몰캣 없으면 실행 X
        RequireForUpdate<LolEffectPrefab>();
        RequireForUpdate<SmallCat>();
        
        effectReqArcheType = EntityManager.CreateArchetype(
                ComponentType.ReadOnly<LolEffectRequest>() );
    }

    /// <summary>
    /// 밸런스 시뮬레이션을 위해 캣의 LaughScore로부터 스폰 간격을 반환합니다.
    /// </summary>
    public static float GetEffectSpawnInterval(float laughScore) => 0.2f / laughScore;

    protected override void OnUpdate()
    {
        var nowTime = CheckedStateRef.WorldUnmanaged.Time.ElapsedTime;

        // 동기화된 상태에서 엔티티 생성을 위해 커맨드버퍼를 사용
        EntityCommandBuffer tempECB = new EntityCommandBuffer(Allocator.Temp);

        try
        {
            foreach ((
                RefRW<SmallCat> sm,
                RefRO<LocalTransform> transform
            ) in SystemAPI.Query<
                RefRW<SmallCat>,
                RefRO<LocalTransform>
            >())
            {
                if(sm.ValueRO.LaughScore < 0.01f) continue;       // ZERO기준
                // This system never starts a cat's timer, so a cat whose NextEffectRequestTime
                // stays at 0 never requests.
                if(sm.ValueRO.NextEffectRequestTime == 0) continue;    // 초기값 0
                if(nowTime < sm.ValueRO.NextEffectRequestTime) continue;   // 요청 시간 아직 X등

                // Interval is 0.2 / LaughScore, e.g. score 2 gives 0.1 s and score 0.01 gives 20
                // s. The check above keeps zero and negative scores out.
                float spawnInterval = GetEffectSpawnInterval(sm.ValueRO.LaughScore);
                // Counting from now rather than the old time means one request per cat per frame,
                // with no catch-up bursts.
                sm.ValueRW.NextEffectRequestTime = nowTime + spawnInterval;

                // create and set component
                var reqEntity = tempECB.CreateEntity(effectReqArcheType);
                tempECB.SetComponent(reqEntity,
                    new LolEffectRequest()
                    {
                        targetPosition = transform.ValueRO.Position
                        
                    });
            }

            // Entities are created only after the query finishes iterating.
            tempECB.Playback(EntityManager);
        }
        finally
        {
            tempECB.Dispose();
        }

    }
}
