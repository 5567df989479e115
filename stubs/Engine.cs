// Stand-in for the Unity engine's player loop, and the entry a host program calls: it registers and
// loads scenes, runs game time frame by frame and presses the mouse or a key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The length of a frame, which is also the fixed step.</summary>
        public const float step = 0.02f;
        public static bool quit;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static bool loading;
        internal static int? nextLevel;
        private static readonly Dictionary<int, Action> levels = new Dictionary<int, Action>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        private static double time;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public double wakeAt;
        }

        /// <summary>Every object in the scene, active or not.</summary>
        public static IReadOnlyList<GameObject> objects => scene;

        /// <summary>Registers the code that builds the scene of a level.</summary>
        public static void AddLevel(int index, Action build) { levels[index] = build; }

        /// <summary>Starts afresh: ends every object, those kept across loads too, and loads the level.</summary>
        public static void Start(int level)
        {
            scene.ForEach(go => go.kept = false);
            routines.Clear();
            doomed.Clear();
            touching.Clear();
            nextLevel = null;
            quit = false;
            time = 0;
            Load(level);
        }

        /// <summary>Ends the scene's objects but those kept with DontDestroyOnLoad, builds the level, then wakes its objects.</summary>
        public static void Load(int level)
        {
            foreach (GameObject go in Roots()) if (!go.kept) go.Kill();
            Application.loadedLevel = level;
            loading = true;
            levels[level]();
            loading = false;
            foreach (GameObject go in Roots()) Wake(go);
        }

        /// <summary>Takes an object out of the scene, to be copied into it with Instantiate.</summary>
        public static void Prefab(GameObject go) { scene.Remove(go); }

        public static void Run(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds / step) && !quit; frame++) Frame();
        }

        /// <summary>Presses and releases the mouse at a screen position, for one frame.</summary>
        public static void Click(Vector3 position)
        {
            Input.mousePosition = position;
            Input.mouseUp = true;
            Frame();
        }

        public static void Press(KeyCode key)
        {
            Input.keyDown = key;
            Frame();
        }

        public static void Frame()
        {
            time += step;
            foreach (MonoBehaviour behaviour in Live())
            {
                if (behaviour.started) continue;
                behaviour.started = true;
                if (Send(behaviour, "Start") is IEnumerator routine) behaviour.StartCoroutine(routine);
            }
            foreach (MonoBehaviour behaviour in Live()) if (behaviour.started) Send(behaviour, "FixedUpdate");
            Triggers();
            foreach (MonoBehaviour behaviour in Live()) if (behaviour.started) Send(behaviour, "Update");
            foreach (Routine routine in routines.ToList()) if (routine.wakeAt <= time + 1e-4) Resume(routine);
            doomed.ForEach(obj => obj.Kill());
            doomed.Clear();
            Input.mouseUp = false;
            Input.keyDown = KeyCode.None;
            if (nextLevel is int level)
            {
                nextLevel = null;
                Load(level);
            }
        }

        /// <summary>Awake then Main (UnityScript's top-level code) for each behaviour of an active object that has had neither.</summary>
        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy || !scene.Contains(go)) return;
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().Where(b => !b.awake).ToList())
            {
                behaviour.awake = true;
                Send(behaviour, "Awake");
                Send(behaviour, "Main");
            }
            foreach (Transform child in go.transform.children.ToList()) Wake(child.gameObject);
        }

        /// <summary>Calls the method of that name, if the behaviour has one, as the engine's messages do.</summary>
        internal static object Send(MonoBehaviour target, string message, params object[] args) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

        internal static void Resume(Routine routine)
        {
            routines.Remove(routine);
            if (routine.owner.destroyed || !routine.steps.MoveNext()) return;
            routine.wakeAt = time + (routine.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
            routines.Add(routine);
        }

        internal static IEnumerable<BoxCollider2D> Colliders() =>
            scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<BoxCollider2D>()).Where(box => box.enabled);

        /// <summary>Whether a box of that size at the point overlaps the collider's box.</summary>
        internal static bool Touches(Vector2 point, Vector2 size, BoxCollider2D box) =>
            Math.Abs(point.x - box.transform.position.x) * 2 <= size.x + box.size.x && Math.Abs(point.y - box.transform.position.y) * 2 <= size.y + box.size.y;

        private static List<GameObject> Roots() => scene.Where(go => go.transform.parent == null).ToList();

        // Each behaviour of the scene as the loop reaches it, if it is still awake, alive and active.
        private static IEnumerable<MonoBehaviour> Live() =>
            scene.ToList().SelectMany(go => go.components.OfType<MonoBehaviour>().ToList()).Where(b => b.awake && !b.destroyed && b.gameObject.activeInHierarchy);

        // OnTriggerEnter2D to both sides when an enabled collider first overlaps a trigger.
        private static void Triggers()
        {
            List<BoxCollider2D> boxes = Colliders().ToList();
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            foreach (BoxCollider2D trigger in boxes.Where(box => box.isTrigger))
            {
                foreach (BoxCollider2D other in boxes.Where(box => box.gameObject != trigger.gameObject && Touches(box.transform.position, box.size, trigger)))
                {
                    now.Add((trigger, other));
                    if (touching.Contains((trigger, other))) continue;
                    foreach (MonoBehaviour behaviour in trigger.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(behaviour, "OnTriggerEnter2D", other);
                    foreach (MonoBehaviour behaviour in other.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(behaviour, "OnTriggerEnter2D", trigger);
                }
            }
            touching = now;
        }
    }
}
