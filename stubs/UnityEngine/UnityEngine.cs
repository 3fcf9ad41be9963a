// A plain stand-in for the Unity engine, which no registry serves: only the members that src/,
// example/ and tests/ call, and the engine's loop (Engine). No physics, rendering or assets:
// the host enters and leaves triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator *(float d, Vector3 a)
        {
            return new Vector3(d * a.x, d * a.y, d * a.z);
        }

        /// <summary>
        /// Only an exact zero length gives the zero vector here; Unity's Vector3.Normalize already
        /// returns zero once the length is at most 1e-5.
        /// </summary>
        public static Vector3 Normalize(Vector3 value)
        {
            float length = MathF.Sqrt(value.x * value.x + value.y * value.y + value.z * value.z);
            return length > 0 ? new Vector3(value.x / length, value.y / length, value.z / length) : new Vector3(0, 0, 0);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, unlike Unity, which sends the message to the editor console
        /// and player log.
        /// </summary>
        public static void Log(object message) { Console.WriteLine(message); }
    }

    /// <summary>
    /// The setter exists only in this stub; Unity's Input.mousePosition is read-only and filled by
    /// the engine.
    /// </summary>
    public static class Input
    {
        // Screen pixels; the host sets it.
        public static Vector3 mousePosition { get; set; }
    }

    public class GameObject
    {
        public string tag = "Untagged";
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<Collider2D> triggers = new List<Collider2D>();

        public GameObject()
        {
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Transform
    {
        public Vector3 position;
        private Vector3 angles;

        // Read back in [0, 360), as Unity gives them.
        public Vector3 eulerAngles
        {
            get { return angles; }
            set { angles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
        }

        static float Wrap(float angle) { return (angle % 360 + 360) % 360; }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Returns nothing here, unlike Unity, which returns the Coroutine it starts.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Run(routine);
        }
    }

    public class Collider2D : Component
    {
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float value) ? value : 0; }
    }

    public class Camera : Component
    {
        public static Camera main
        {
            get { return Engine.objects.Where(o => o.tag == "MainCamera").SelectMany(o => o.components).OfType<Camera>().FirstOrDefault(); }
        }

        // Orthographic as Unity's 2D default: size 5 (half the height) on a 1920x1080 screen.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 centre = transform.position;
            float unitsPerPixel = 5f / 540;
            return new Vector3(centre.x + (position.x - 960) * unitsPerPixel, centre.y + (position.y - 540) * unitsPerPixel, centre.z + position.z);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForFixedUpdate
    {
    }

    public class WaitForEndOfFrame
    {
    }

    // The engine's loop: one fixed step of 0.02 s a frame, in Unity's order.
    public static class Engine
    {
        class Routine
        {
            public IEnumerator body;
            public decimal due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static decimal now;

        public static float time { get { return (float)now; } }

        // Empties the scene, as loading a new one does.
        public static void Reset()
        {
            objects.Clear();
            routines.Clear();
            now = 0;
            Input.mousePosition = new Vector3(0, 0, 0);
        }

        public static void Enter(GameObject obj, Collider2D other)
        {
            obj.triggers.Add(other);
            Send(obj, "OnTriggerEnter2D", other);
        }

        /// <summary>
        /// No OnTriggerExit2D is sent, unlike Unity, which calls it when a trigger contact ends.
        /// </summary>
        public static void Exit(GameObject obj, Collider2D other)
        {
            obj.triggers.Remove(other);
        }

        /// <summary>
        /// Update is never called, and a routine that yields null never resumes, unlike Unity,
        /// which calls Update every frame and resumes a null yield on the next frame.
        /// </summary>
        public static void Step()
        {
            now += 0.02m;
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in Behaviours()) Call(b, "FixedUpdate");
            foreach (GameObject obj in objects.ToList())
                foreach (Collider2D other in obj.triggers.ToList()) Send(obj, "OnTriggerStay2D", other);
            Resume(r => r.body.Current is WaitForFixedUpdate);
            Resume(r => r.body.Current is WaitForSeconds && now >= r.due);
            foreach (MonoBehaviour b in Behaviours()) Call(b, "LateUpdate");
            Resume(r => r.body.Current is WaitForEndOfFrame);
        }

        // Runs the routine at once up to its first yield.
        internal static void Run(IEnumerator body)
        {
            Routine routine = new Routine { body = body };
            routines.Add(routine);
            Advance(routine);
        }

        static void Advance(Routine routine)
        {
            if (!routine.body.MoveNext()) routines.Remove(routine);
            else if (routine.body.Current is WaitForSeconds wait) routine.due = now + (decimal)wait.seconds;
        }

        static void Resume(Predicate<Routine> ready)
        {
            foreach (Routine routine in routines.FindAll(ready)) Advance(routine);
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
        }

        static void Send(GameObject obj, string message, params object[] args)
        {
            foreach (MonoBehaviour b in obj.components.OfType<MonoBehaviour>().ToList()) Call(b, message, args);
        }

        // Messages reach private methods too; one that returns IEnumerator runs as a coroutine.
        static void Call(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null && method.Invoke(b, args) is IEnumerator routine) b.StartCoroutine(routine);
        }
    }
}
