// Stand-in for the Unity engine: only the members that the mod and the example host call. Vector and
// rotation maths is handed on to System.Numerics; objects, transforms, colliders and scenes are plain
// objects in memory, and the host advances time a frame at a time. No rendering, no physics steps.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => ((N.Vector3)this).Length();
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        // Unity compares vectors with a tolerance of 1e-5 on the distance.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => ((N.Vector3)this).GetHashCode();
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
        public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        private N.Quaternion q;
        private Quaternion(N.Quaternion q) { this.q = q; }
        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        /// <summary>Degrees, applied in Unity's order: z first, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(
            N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitY, y * Mathf.Deg2Rad)
            * N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitX, x * Mathf.Deg2Rad)
            * N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitZ, z * Mathf.Deg2Rad));

        public static Quaternion Inverse(Quaternion r) => new Quaternion(N.Quaternion.Inverse(r.q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion r, Vector3 v) => N.Vector3.Transform(v, r.q);

        /// <summary>The z-x-y Euler angles in degrees, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float sx = Mathf.Clamp(2f * (q.W * q.X - q.Y * q.Z), -1f, 1f);
                float x = MathF.Asin(sx);
                float y = MathF.Atan2(2f * (q.W * q.Y + q.X * q.Z), 1f - 2f * (q.X * q.X + q.Y * q.Y));
                float z = MathF.Atan2(2f * (q.W * q.Z + q.X * q.Y), 1f - 2f * (q.X * q.X + q.Z * q.Z));
                return new Vector3(Degrees(x), Degrees(y), Degrees(z));
            }
        }

        private static float Degrees(float radians) => (radians * Mathf.Rad2Deg % 360f + 360f) % 360f;
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float MoveTowards(float current, float target, float maxDelta) =>
            MathF.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
    }

    public static class Time
    {
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>Called by the host at the start of each frame.</summary>
        public static void Advance(float deltaTime)
        {
            frameCount++;
            unscaledDeltaTime = deltaTime;
            unscaledTime += deltaTime;
        }
    }

    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            component.Awake();
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        /// <summary>Runs once when the component is added, as Unity's Awake.</summary>
        protected internal virtual void Awake() { }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>Position and rotation relative to a parent; no scale.</summary>
    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
    }

    public struct Bounds
    {
        public Vector3 center, size;
    }

    /// <summary>An axis-aligned box of the given size around its object's position.</summary>
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        public Vector3 size;
        public Bounds bounds => new Bounds { center = transform.position, size = size };
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
        protected internal override void Awake() => all.Add(this);
    }

    /// <summary>Holds the state that the mod reads and clears; nothing moves it between frames.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
    }

    public enum QueryTriggerInteraction
    {
        Collide
    }

    public static class Physics
    {
        /// <summary>The colliders whose box comes within radius of the centre. Layers and triggers are
        /// not modelled, so the mask and the trigger rule take in every collider.</summary>
        public static Il2CppReferenceArray<Collider> OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return new Il2CppReferenceArray<Collider>(Collider.all.Where(c =>
            {
                Vector3 half = c.bounds.size * 0.5f;
                Vector3 nearest = N.Vector3.Clamp(position, c.bounds.center - half, c.bounds.center + half);
                return (nearest - position).magnitude <= radius;
            }).ToArray());
        }

        /// <summary>Transforms are read directly by the queries above, so there is nothing to push.</summary>
        public static void SyncTransforms()
        {
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application
    {
        /// <summary>Set by the host.</summary>
        public static bool isFocused = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static Scene active;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => active = new Scene { name = sceneName };
    }
}

namespace UnityEngine.XR
{
    /// <summary>Present only while a headset is connected.</summary>
    public class XRInputSubsystem
    {
    }
}
