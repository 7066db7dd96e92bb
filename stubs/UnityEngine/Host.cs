// Stands in for the Unity engine's player loop. Its public part is what the host (the example, the tests)
// drives: the build's scenes, one frame, the keys held and whether Quit was asked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal class Call
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
            public float until;
        }

        /// <summary>The build's scenes by index: a name and what builds it (its objects, their fields set).</summary>
        public static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();

        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static bool quitAsked;

        internal static float time;
        internal static int frame;
        internal static int levelToLoad = -1;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Call> invokes = new List<Call>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Component> toAwake = new List<Component>();
        static bool building;

        /// <summary>
        /// One frame: Start, Update, coroutines, Invokes due, the frame's Destroys, then a level asked for.
        /// </summary>
        public static void Frame(float seconds)
        {
            frame++;
            Time.deltaTime = seconds * Time.timeScale;
            time += Time.deltaTime;
            foreach (Behaviour b in Find<Behaviour>())
            {
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (Behaviour b in Find<Behaviour>())
                if (b.started && Runs(b))
                    Send(b, "Update");
            foreach (Routine r in routines.ToArray())
            {
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)
                    routines.Remove(r);
                else if (r.frame < frame && r.until <= time)
                    Step(r);
            }
            foreach (Call call in invokes.Where(call => call.at <= time).ToList())
            {
                invokes.Remove(call);
                if (!call.owner.destroyed)
                    Send(call.owner, call.method);
            }
            foreach (Object obj in toDestroy.ToList())
                Kill(obj);
            toDestroy.Clear();
            if (levelToLoad >= 0)
                LoadLevel();
        }

        static bool Runs(Behaviour b)
        {
            return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        internal static IEnumerable<T> Find<T>()
        {
            return objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToList();
        }

        /// <summary>Finds a message by name, private too, and logs what it throws, as Unity does.</summary>
        static void Send(Component c, string message, params object[] args)
        {
            MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null)
                return;
            try
            {
                m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            Routine r = new Routine { owner = owner, steps = steps };
            routines.Add(r);
            Step(r);
        }

        static void Step(Routine r)
        {
            bool more = false;
            try
            {
                more = r.steps.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            if (!more)
            {
                routines.Remove(r);
                return;
            }
            r.frame = frame;
            // Only WaitForSeconds delays a coroutine. Any other yielded value, including a nested
            // IEnumerator or a web request, waits one frame, whereas Unity runs a nested
            // IEnumerator to its end and waits for a web request to finish.
            WaitForSeconds wait = r.steps.Current as WaitForSeconds;
            r.until = wait == null ? 0 : time + wait.seconds;
        }

        internal static void Added(Component c)
        {
            if (building)
                toAwake.Add(c);
            else
                Awake(c);
        }

        static void Awake(Component c)
        {
            if (c.awoken || c.destroyed || !c.gameObject.activeInHierarchy)
                return;
            c.awoken = true;
            Send(c, "Awake");
        }

        internal static void AwakeTree(GameObject go)
        {
            if (building)
                return;
            foreach (Component c in go.components.ToList())
                Awake(c);
            foreach (GameObject child in Children(go))
                AwakeTree(child);
        }

        static List<GameObject> Children(GameObject go)
        {
            return objects.Where(o => o.transform.parent == go.transform).ToList();
        }

        internal static void Kill(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (GameObject child in Children(go))
                    Kill(child);
                foreach (Component c in go.components.ToList())
                    Kill(c);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                // OnDisable is not sent before OnDestroy as Unity sends it, and OnEnable is never
                // sent.
                if (c.awoken)
                    Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Destroys the root objects not kept, builds the scene, wakes it, then sends OnLevelWasLoaded,
        /// which Unity does not send for the first scene.
        /// </summary>
        static void LoadLevel()
        {
            int level = levelToLoad;
            levelToLoad = -1;
            if (level >= scenes.Count)
            {
                Debug.LogError("Level " + level + " is not in the build");
                return;
            }
            foreach (GameObject go in objects.Where(go => go.transform.parent == null && !go.kept).ToList())
                Kill(go);
            bool first = Application.loadedLevel < 0;
            building = true;
            scenes[level].Value();
            building = false;
            Application.loadedLevel = level;
            foreach (Component c in toAwake.ToList())
                Awake(c);
            toAwake.Clear();
            if (!first)
                foreach (Component c in objects.SelectMany(go => go.components).Where(c => c.awoken).ToList())
                    if (!c.destroyed)
                        Send(c, "OnLevelWasLoaded", level);
        }
    }
}
