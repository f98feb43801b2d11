// Stand-in for the UnityEngine API that the game calls: no rendering, no physics simulation and
// no asset store. The host (the example or a test) sets the camera, the pointer and the buttons.
namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal Object Clone() => (Object)MemberwiseClone();
    }

    /// <summary>A blank placeholder: there is no art here, only the sprite's name.</summary>
    public class Sprite : Object { }

    public class SpriteRenderer : Object
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }

    /// <summary>An orthographic camera at the origin.</summary>
    public class Camera : Object
    {
        public static Camera main;
        public float orthographicSize = 5;
        public int pixelWidth = 1600, pixelHeight = 900;
        public Rect rect = new Rect { width = 1, height = 1 };

        public float aspect => (float)pixelWidth / pixelHeight;

        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(
            (position.x / pixelWidth * 2 - 1) * orthographicSize * aspect,
            (position.y / pixelHeight * 2 - 1) * orthographicSize,
            position.z);
    }

    public struct Rect
    {
        public float width, height;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static readonly bool[] mouseButtons = new bool[3];

        public static bool GetMouseButton(int button) => mouseButtons[button];
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        /// <summary>Seconds since the world started, set by World.Update.</summary>
        public static float time { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>No assets here: gives a blank object that carries the asked name.</summary>
        public static T Load<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class Application
    {
        public static bool isPlaying;
    }

    public enum SimulationMode
    {
        FixedUpdate,
        Update,
        Script,
    }

    public static class Physics
    {
        public static SimulationMode simulationMode = SimulationMode.FixedUpdate;
    }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : System.Attribute { }
}

namespace UnityEngine.Rendering
{
    /// <summary>Only imported by the game; a type makes the namespace exist.</summary>
    internal class ImportOnly { }
}
