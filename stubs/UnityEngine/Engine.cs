// Engine stand-in: the frame loop, life-cycle messages, coroutines, the main-thread SynchronizationContext,
// Time and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static readonly MainContext context = new MainContext();
        internal static readonly StringBuilder log = new StringBuilder();
        internal static int frameCount;
        internal static float frameTime;
        internal static bool busy;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void EnsureMain() => SynchronizationContext.SetSynchronizationContext(context);

        internal static Component Create(Type type, GameObject owner)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            owner.Attach(c);
            return c;
        }

        internal static int NewObjectScene() => SceneManagement.SceneManager.buildingScene ?? SceneManagement.SceneManager.activeHandle;

        internal static List<Transform> RootTransforms(int scene) => roots.Where(r => r.sceneHandle == scene).Select(r => r.transform).ToList();

        /// <summary>The object and its descendants, depth first; inactive ones only when asked.</summary>
        internal static IEnumerable<GameObject> Tree(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                yield break;
            }
            var stack = new Stack<GameObject>();
            stack.Push(go);
            while (stack.Count > 0)
            {
                GameObject g = stack.Pop();
                yield return g;
                for (int i = g.transform.children.Count - 1; i >= 0; i--)
                {
                    GameObject c = g.transform.children[i].gameObject;
                    if (includeInactive || c.activeSelf)
                    {
                        stack.Push(c);
                    }
                }
            }
        }

        internal static IEnumerable<GameObject> AllObjects(bool includeInactive) =>
            roots.ToArray().SelectMany(r => Tree(r, includeInactive));

        internal static MethodInfo Find(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (name == "OnAudioFilterRead" ? 2 : 0));
                }
                methods[(type, name)] = m;
            }
            return m;
        }

        /// <summary>Sends a life-cycle message; an exception is logged, as the engine does.</summary>
        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour mb)
                {
                    Call(mb, "Awake");
                }
            }
        }

        /// <summary>Raises Awake, or stops the coroutines, down the tree after a change of activeInHierarchy.</summary>
        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now)
            {
                return;
            }
            // Only Awake is raised on activation, and coroutines are stopped on deactivation.
            // OnEnable and OnDisable are never sent in this stub, unlike Unity, which sends them
            // on every change of activeInHierarchy.
            if (now)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (go.activeInHierarchy)
                    {
                        Awaken(c);
                    }
                }
            }
            else
            {
                Coroutines.StopObject(go);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    ActiveChanged(child.gameObject, was);
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!(obj is null) && !destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (GameObject g in Tree(go, true).ToArray())
                {
                    Coroutines.StopObject(g);
                    g.components.OfType<MonoBehaviour>().Where(mb => mb.awoken).ToList().ForEach(mb => Call(mb, "OnDestroy"));
                    g.components.ForEach(c => c.destroyed = true);
                    g.destroyed = true;
                }
                Transform parent = go.transform.parentField;
                if (parent != null)
                {
                    parent.children.Remove(go.transform);
                }
                roots.Remove(go);
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (mb.awoken)
                    {
                        Call(mb, "OnDestroy");
                    }
                }
                comp.gameObject.components.Remove(comp);
                comp.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        /// <summary>Every enabled MonoBehaviour on an active object, in hierarchy order.</summary>
        internal static List<MonoBehaviour> LiveBehaviours() =>
            AllObjects(false).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        internal static void Frame()
        {
            frameCount++;
            float now = (float)clock.Elapsed.TotalSeconds;
            frameTime = now;
            busy = context.Run() | SceneManagement.SceneManager.RunPending();

            // Each frame sends only Start and Update. FixedUpdate and LateUpdate, which Unity also
            // sends every frame, are never called in this stub.
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour b in live)
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.isActiveAndEnabled && b.started)
                {
                    Call(b, "Update");
                }
            }
            busy |= Coroutines.Run();
            Input.EndFrame();
            busy |= destroyQueue.Count > 0;
            while (destroyQueue.Count > 0)
            {
                Object[] queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queued)
                {
                    DestroyNow(o);
                }
            }
            Audio.Refresh(live);
        }

        internal static void Reset()
        {
            foreach (GameObject go in roots.ToArray())
            {
                DestroyNow(go);
            }
            roots.Clear();
            destroyQueue.Clear();
            Coroutines.all.Clear();
            context.Clear();
            SceneManagement.SceneManager.Reset();
            Audio.Refresh(new List<MonoBehaviour>());
            Microphone.next = 0;
            lock (log)
            {
                log.Clear();
            }
        }

        internal static void Print(string line)
        {
            lock (log)
            {
                log.AppendLine(line);
            }
        }

        internal static string TakeLog()
        {
            lock (log)
            {
                string s = log.ToString();
                log.Clear();
                return s;
            }
        }
    }

    /// <summary>Resumes awaits on the frame loop, as Unity's synchronization context does.</summary>
    sealed class MainContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
            }
        }

        internal bool Run()
        {
            (SendOrPostCallback, object)[] work;
            lock (queue)
            {
                work = queue.ToArray();
                queue.Clear();
            }
            foreach (var (d, state) in work)
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return work.Length > 0;
        }

        internal void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        /// <summary>
        /// Game code cannot read isDone here because it is an internal field; Unity exposes isDone,
        /// and progress, as public read-only properties.
        /// </summary>
        internal bool isDone;
    }

    static class Coroutines
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            all.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.steppedFrame = Engine.frameCount;
            c.waitFor = null;
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    Stop(c);
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner)
                {
                    c.stack.Push(inner);
                    continue;
                }
                c.waitFor = y;
                if (y is WaitForSeconds w)
                {
                    c.resumeAt = Engine.frameTime + w.seconds;
                }
                return;
            }
        }

        /// <summary>
        /// A yielded Coroutine falls to the default case, so it resumes the next frame in this
        /// stub, unlike Unity, which waits until that coroutine ends. WaitForEndOfFrame likewise
        /// resumes a frame later, not at the end of the same frame.
        /// </summary>
        static bool Ready(Coroutine c) => c.waitFor switch
        {
            WaitForSeconds _ => Engine.frameTime >= c.resumeAt,
            AsyncOperation op => op.isDone,
            _ => true,
        };

        /// <summary>Resumes every coroutine whose wait is over; true when any ran.</summary>
        internal static bool Run()
        {
            bool ran = false;
            foreach (Coroutine c in all.ToArray())
            {
                if (!c.done && c.steppedFrame < Engine.frameCount && Ready(c))
                {
                    ran = true;
                    Step(c);
                }
            }
            return ran;
        }

        static void Stop(Coroutine c)
        {
            c.done = true;
            all.Remove(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in all.Where(c => ReferenceEquals(c.owner, owner)).ToArray())
            {
                Stop(c);
            }
        }

        internal static void StopObject(GameObject go)
        {
            foreach (Coroutine c in all.Where(c => ReferenceEquals(c.owner.gameObject, go)).ToArray())
            {
                Stop(c);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Time.time here is wall-clock seconds read at the start of each frame, unaffected by any
        /// time scale, unlike Unity's scaled Time.time.
        /// </summary>
        public static float time => Engine.frameTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print($"Log: {message}");
        public static void LogWarning(object message) => Engine.Print($"Warning: {message}");
        public static void LogError(object message) => Engine.Print($"Error: {message}");
        public static void LogException(Exception exception) => Engine.Print($"Exception: {exception}");
    }
}
