// Stand-in for the Unity engine's components and services that the scripts use: Renderer and
// Material, Rigidbody, Collider, Camera, ParticleSystem, TextMesh, UI Text, Time, Random, Input,
// Debug, Gizmos, SceneManager and the inspector attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture = new Texture();
        public Material() { }
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; }
    }

    public class Renderer : Component
    {
        Material _material;
        bool _own;

        /// <summary>The renderer's own copy of its material, made at the first read.</summary>
        public Material material
        {
            get
            {
                if (!_own)
                    _material = _material == null ? new Material() : new Material(_material);
                _own = true;
                return _material;
            }
            set { _material = value; _own = false; }
        }

        internal override Component Clone()
        {
            var r = (Renderer)base.Clone();
            r._own = false;
            return r;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1, drag;
        internal Vector3 force;
        public void AddForce(Vector3 f) => force += f;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
    }

    public class Camera : Component
    {
        public float fieldOfView = 60, aspect = 1, nearClipPlane = 0.3f, farClipPlane = 1000;
    }

    public class ParticleSystem : Component
    {
        public void Emit(int count) { }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale = 1, fixedDeltaTime = 0.02f;
    }

    public static class Random
    {
        static System.Random _random = new System.Random();
        public static void InitState(int seed) => _random = new System.Random(seed);
        public static float value => (float)_random.NextDouble();
        public static int Range(int min, int max) => max > min ? _random.Next(min, max) : min;
    }

    public static class Input
    {
        static Dictionary<string, float> _axes = new Dictionary<string, float>();
        static ICollection<string> _buttons = new List<string>();
        static bool _down;

        /// <summary>What the host holds for the coming frame; down tells if it is the first frame held.</summary>
        public static void Hold(Dictionary<string, float> axes, ICollection<string> buttons, bool down)
        {
            _axes = axes;
            _buttons = buttons;
            _down = down;
        }

        public static float GetAxis(string name) => _axes.TryGetValue(name, out var v) ? v : 0;
        public static bool GetButton(string name) => _buttons.Contains(name);
        public static bool GetButtonDown(string name) => _down && GetButton(name);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    // Editor drawing: nothing to draw here.
    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string name) => Engine.pendingScene = name;
    }
}
