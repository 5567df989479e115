// Stand-in for the Unity engine's scripting types: only the members the game scripts call, each doing
// a plain version of the engine's work. Nothing is drawn or played; Engine.cs runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>Copies a prefab, with its components and children, into the scene.</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component) original).gameObject;
            GameObject copy = source.Copy(null);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.Wake(copy);
            return original is GameObject ? copy : copy.GetComponent(original.GetType());
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { Engine.doomed.Add(obj); }

        public static void DontDestroyOnLoad(Object target) { ((GameObject) target).kept = true; }

        internal virtual void Kill() { destroyed = true; }

        // A destroyed object compares equal to null, as the engine's objects do.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = a is null || a.destroyed, bGone = b is null || b.destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        internal bool active = true, kept;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.scene.Add(this);
        }

        public Transform transform => (Transform) components[0];
        public Renderer renderer => (Renderer) GetComponent(typeof(Renderer));
        public AudioSource audio => (AudioSource) GetComponent(typeof(AudioSource));
        public Collider2D collider2D => (Collider2D) GetComponent(typeof(Collider2D));
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unity's GameObject.Find treats a name containing '/' as a path through the hierarchy.
        /// This stub only compares whole names, so such a path finds nothing here.
        /// </summary>
        public static GameObject Find(string name) => Engine.scene.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (!Engine.loading) Engine.Wake(this);
            return component;
        }

        public void SetActive(bool value)
        {
            active = value;
            if (value && !Engine.loading) Engine.Wake(this);
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type).FirstOrDefault();

        /// <summary>This object's and its active children's components, depth first.</summary>
        public Component[] GetComponentsInChildren(Type type) => !activeInHierarchy ? new Component[0] :
            components.Where(type.IsInstanceOfType).Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren(type))).ToArray();

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name) { tag = tag, active = active };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.rotation = transform.rotation;
            copy.components.AddRange(components.Skip(1).Select(component => component.CopyTo(copy)));
            foreach (Transform child in transform.children.ToList()) child.gameObject.Copy(copy.transform);
            return copy;
        }

        internal override void Kill()
        {
            foreach (Transform child in transform.children.ToList()) child.gameObject.Kill();
            foreach (Component component in components) component.destroyed = true;
            destroyed = true;
            transform.parent = null;
            Engine.scene.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public Renderer renderer => gameObject.renderer;

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component) MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public sealed class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            // Unity's position also applies the parents' rotation and scale. This stub only adds
            // the parent's position, so under a rotated or scaled parent it differs from Unity.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>Follows a path of child names such as "Head/Face/Mouth".</summary>
        public Transform Find(string name)
        {
            Transform found = this;
            foreach (string part in name.Split('/'))
            {
                found = found.children.FirstOrDefault(child => child.gameObject.name == part);
                if (found is null) return null;
            }
            return found;
        }

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(float x, float y, float z) { position += rotation * new Vector3(x, y, z); }

        public void Rotate(Vector3 axis, float angle) { rotation *= Quaternion.AngleAxis(angle, axis); }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;

        /// <summary>Runs the routine to its first yield now, then on in game time.</summary>
        public void StartCoroutine(IEnumerator routine) { Engine.Resume(new Engine.Routine { owner = this, steps = routine }); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { StartCoroutine(Repeat(methodName, time, repeatRate)); }

        private IEnumerator Repeat(string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            while (true)
            {
                Engine.Send(this, methodName);
                yield return new WaitForSeconds(repeatRate);
            }
        }
    }

    public class Camera : Component
    {
        public static Camera main => (Camera) Engine.scene.FirstOrDefault(go => go.tag == "MainCamera" && go.activeInHierarchy)?.GetComponent(typeof(Camera));

        /// <summary>Screen and world coordinates are the same here.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public virtual Bounds bounds => new Bounds(transform.position, default);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>The sprite's size times the transform's scale.</summary>
        public override Bounds bounds => new Bounds(transform.position, new Vector3(sprite.bounds.size.x * transform.localScale.x, sprite.bounds.size.y * transform.localScale.y, 0));
    }

    /// <summary>A blank placeholder image of a given size in world units.</summary>
    public class Sprite : Object
    {
        public readonly Bounds bounds;

        public Sprite(string name, float width, float height)
        {
            this.name = name;
            bounds = new Bounds(default, new Vector3(width, height, 0));
        }
    }

    public class Animator : Component
    {
        public readonly SortedDictionary<string, bool> flags = new SortedDictionary<string, bool>();

        public void SetBool(string name, bool value) { flags[name] = value; }
    }

    public class Animation : Component { }

    public class AudioSource : Component
    {
        /// <summary>
        /// Unity plays the source's clip. This stub plays nothing and prints the object's name
        /// instead.
        /// </summary>
        public void Play() { Console.WriteLine("(sound) " + gameObject.name); }
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider?.transform;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        /// <summary>A point test: the first enabled box collider of an active object under the origin. The direction is not followed.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) =>
            new RaycastHit2D { collider = Engine.Colliders().FirstOrDefault(box => Engine.Touches(origin, default, box)) };
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => default;

        public static float Distance(Vector2 a, Vector2 b) => (float) Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));

        public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 currentVelocity, float smoothTime)
        {
            float vx = currentVelocity.x, vy = currentVelocity.y;
            Vector2 result = new Vector2(Damp(current.x, target.x, ref vx, smoothTime), Damp(current.y, target.y, ref vy, smoothTime));
            currentVelocity = new Vector2(vx, vy);
            return result;
        }

        // One frame of a critically damped spring toward the target, solved exactly; it stops at the
        // target instead of passing it.
        private static float Damp(float current, float target, ref float velocity, float smoothTime)
        {
            float omega = 2 / smoothTime, offset = current - target, change = (velocity + omega * offset) * Time.deltaTime;
            float decay = (float) Math.Exp(-omega * Time.deltaTime), next = (offset + change) * decay;
            velocity = (velocity - omega * change) * decay;
            if (next * offset >= 0) return target + next;
            velocity = 0;
            return target;
        }
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public record struct Quaternion(float x, float y, float z, float w)
    {
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        internal static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * (float) Math.PI / 360, sin = (float) Math.Sin(half);
            return new Quaternion(axis.x * sin, axis.y * sin, axis.z * sin, (float) Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        // v + w t + u × t, with u the vector part and t = 2 u × v.
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3(v.x + q.w * tx + q.y * tz - q.z * ty, v.y + q.w * ty + q.z * tx - q.x * tz, v.z + q.w * tz + q.x * ty - q.y * tx);
        }
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color black => new Color(0, 0, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);
    }

    public record struct Bounds(Vector3 center, Vector3 size);

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Round(float f) => (float) Math.Round(f);
        public static float Sqrt(float f) => (float) Math.Sqrt(f);
        public static int CeilToInt(float f) => (int) Math.Ceiling(f);
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        /// <summary>Restarts the sequence, so that a run can be repeated.</summary>
        public static int seed { set { generator = new System.Random(value); } }

        public static int Range(int min, int max) => generator.Next(min, max);
        /// <summary>
        /// Unity's float Range can return max itself. NextDouble stays below 1, so this one always
        /// stays below max.
        /// </summary>
        public static float Range(float min, float max) => min + (float) generator.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
    }

    /// <summary>
    /// Unity's KeyCode has a value for every key. This stub defines only None and Escape, so
    /// parsing any other key name fails.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        internal static bool mouseUp;
        internal static KeyCode keyDown;
        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Unity also reports releases of the right and middle buttons. Here only button 0 ever
        /// reads true, and only during the frame run by Engine.Click.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetKeyDown(KeyCode key) => key == keyDown;
    }

    public static class Application
    {
        public static int loadedLevel { get; internal set; }

        /// <summary>The folder named by PERSISTENT_DATA_PATH, else one under the user's local data.</summary>
        public static string persistentDataPath => Directory.CreateDirectory(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-data")).FullName;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadLevel(int index) { Engine.nextLevel = index; }

        public static void Quit() { Engine.quit = true; }

        /// <summary>No browser is opened; the address is printed.</summary>
        public static void OpenURL(string url) { Console.WriteLine("(open) " + url); }
    }

    public static class Time
    {
        /// <summary>
        /// Unity's deltaTime is the measured length of the last frame. Here it is always the fixed
        /// 0.02-second step.
        /// </summary>
        public static float deltaTime => Engine.step;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
