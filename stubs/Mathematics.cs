// Stand-in for the Unity.Mathematics package: the vector types, quaternion and math calls that
// the game uses.
namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;

        public float2(float x, float y) => (this.x, this.y) = (x, y);

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
    }

    public struct float3
    {
        public static readonly float3 zero;
        public float x, y, z;

        public float3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public float3(float2 xy, float z) : this(xy.x, xy.y, z) { }
        public float3(float v) : this(v, v, v) { }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);

        /// <summary>
        /// Prints two decimals as (x, y, z), where Unity.Mathematics prints float3(xf, yf, zf).
        /// </summary>
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct quaternion
    {
        public float x, y, z, w;

        /// <summary>Rotation by angles in radians, applied about z, then x, then y.</summary>
        public static quaternion Euler(float x, float y, float z)
        {
            float sx = math.sin(x / 2), cx = System.MathF.Cos(x / 2);
            float sy = math.sin(y / 2), cy = System.MathF.Cos(y / 2);
            float sz = math.sin(z / 2), cz = System.MathF.Cos(z / 2);
            return new quaternion
            {
                x = sx * cy * cz + cx * sy * sz,
                y = cx * sy * cz - sx * cy * sz,
                z = cx * cy * sz - sx * sy * cz,
                w = cx * cy * cz + sx * sy * sz,
            };
        }
    }

    public struct RigidTransform
    {
        public quaternion rot;
        public float3 pos;
    }

    public struct AABB
    {
        public float3 Center;
        public float3 Extents;

        public float3 Min => Center - Extents;
        public float3 Max => Center + Extents;

        public bool Contains(float3 point) =>
            System.MathF.Abs(point.x - Center.x) <= Extents.x &&
            System.MathF.Abs(point.y - Center.y) <= Extents.y &&
            System.MathF.Abs(point.z - Center.z) <= Extents.z;
    }

    public static class math
    {
        public const float PI = 3.14159265f;

        public static float sin(float x) => System.MathF.Sin(x);
        public static float radians(float degrees) => degrees * PI / 180;
        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static float max(float x, float y) => System.MathF.Max(x, y);
    }

    /// <summary>Only the target of the game's `Random` aliases; it calls UnityEngine.Random.</summary>
    public struct Random { }
}
