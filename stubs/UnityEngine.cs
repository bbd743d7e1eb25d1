// Stand-in for the Unity engine: objects found by type, GameObjects with components whose Awake runs
// on AddComponent, a parent chain, coroutines on a clock the host lets run on, UI.Text and fonts.
// Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> All = new List<Object>();
        readonly int _id;
        public virtual string name { get; set; }
        public Object() { _id = All.Count + 1; All.Add(this); }
        public int GetInstanceID() => _id;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        public Transform transform { get; }
        public GameObject(string name) { this.name = name; transform = new Transform { gameObject = this }; }

        // Creates the component on this object and calls its Awake, whatever its access, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public class MonoBehaviour : Component
    {
        // The routine runs to its first yield at once, then on the clock.
        public void StartCoroutine(IEnumerator routine) => Time.Resume(routine);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        static readonly List<(float At, IEnumerator Routine)> Waiting = new List<(float, IEnumerator)>();
        public static float time { get; private set; }

        internal static void Resume(IEnumerator routine)
        {
            if (routine.MoveNext()) Waiting.Add((time + ((WaitForSeconds)routine.Current).seconds, routine));
        }

        // Lets the clock run on by the given seconds, resuming each routine when its wait is over.
        public static void Run(float seconds)
        {
            float end = time + seconds;
            while (Waiting.Count > 0)
            {
                var next = Waiting.MinBy(w => w.At);
                if (next.At > end) break;
                Waiting.Remove(next);
                time = next.At;
                Resume(next.Routine);
            }
            time = end;
        }
    }

    public class Font : Object
    {
        public bool dynamic;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
        public Font font;
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SDFAA }
}

namespace UnityEngine.Rendering
{
    // Imported by the plugin, nothing used.
    public class GraphicsSettings { }
}
