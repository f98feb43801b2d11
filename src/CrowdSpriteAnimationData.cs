/*
 * Holds, as one component, the names of two idle and two laugh sprites and how long each sprite is
 * shown.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Rendering;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Collections;

public struct CrowdSpriteAnimationData : IComponentData
{
    public FixedString128Bytes idleSprite1;
    public FixedString128Bytes idleSprite2;
    public FixedString128Bytes laughSprite1;
    public FixedString128Bytes laughSprite2;
    public float SpriteDuration;
}
