// Stand-in for the Unity player loop (stand-in only: Unity has no such class). One Frame() call
// runs one frame: pending Starts, Update, coroutines, LateUpdate, then the await continuations
// queued to the main thread, and advances Time. An exception in a message, coroutine or
// continuation is logged and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly MainThreadContext context = new MainThreadContext();
        private static int frameCount;

        /// <summary>Runs one frame on the calling thread, which becomes the main thread.</summary>
        public static void Frame()
        {
            InstallContext();
            frameCount++;
            var components = new List<Component>();
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy) components.AddRange(go.components);
            foreach (var c in components)
                if (Live(c) && !c.started) { c.started = true; StartMessage(c); }
            foreach (var c in components)
                if (Live(c) && c.started) Send(c, "Update");
            foreach (var co in coroutines.ToArray())
                if (co.startFrame != frameCount) Step(co);
            foreach (var c in components)
                if (Live(c) && c.started) Send(c, "LateUpdate");
            context.Drain();
            Time.Advance();
        }

        /// <summary>Runs frames until the condition holds; false when the seconds run out first.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup > end) return false;
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Destroys every object and forgets coroutines, queued continuations and prefs.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) go.DestroyNow();
            objects.Clear();
            coroutines.Clear();
            context.Clear();
            PlayerPrefs.values.Clear();
            InstallContext();
        }

        internal static void InstallContext()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        private static bool Live(Component c) => !c.destroyed && c.awoken && c.gameObject.activeInHierarchy;

        internal static void Awaken(Component c)
        {
            InstallContext();
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.destroyed && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
        }

        private static void StartMessage(Component c)
        {
            var method = Find(c.GetType(), "Start");
            if (method == null) return;
            object result = Invoke(c, method);
            if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        internal static void Send(Component c, string message)
        {
            var method = Find(c.GetType(), message);
            if (method != null) Invoke(c, method);
        }

        private static object Invoke(Component c, MethodInfo method)
        {
            try
            {
                return method.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            InstallContext();
            var co = new Coroutine { owner = owner, startFrame = frameCount };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Moves a coroutine on until it waits; a nested IEnumerator (a CustomYieldInstruction too) runs at once.</summary>
        private static void Step(Coroutine co)
        {
            try
            {
                while (!co.finished)
                {
                    if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.finished = true; break; }
                    if (co.waitFor != null && !Ready(co)) return;
                    co.waitFor = null;
                    var top = co.stack.Peek();
                    if (!top.MoveNext())
                    {
                        co.stack.Pop();
                        co.finished = co.stack.Count == 0;
                        continue;
                    }
                    object current = top.Current;
                    if (current == null) return;
                    if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                    co.waitFor = current;
                    // WaitForSeconds counts real time here. Unity's WaitForSeconds counts scaled
                    // game time, so Time.timeScale also changes how long it waits.
                    if (current is WaitForSeconds wait) co.waitUntil = Time.realtimeSinceStartup + wait.seconds;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                co.finished = true;
            }
            coroutines.Remove(co);
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.waitFor)
            {
                case WaitForSeconds _: return Time.realtimeSinceStartup >= co.waitUntil;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.finished;
                default: return true;
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> mQueue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => mQueue.Enqueue((d, state));

            /// <summary>
            /// Runs the callback at once on whatever thread calls. Unity's main-thread context does
            /// that only on the main thread; from any other thread it queues the callback and
            /// blocks until the main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was queued before this frame's drain; what they queue runs next frame.</summary>
            public void Drain()
            {
                for (int n = mQueue.Count; n > 0 && mQueue.TryDequeue(out var item); n--)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            public void Clear() => mQueue.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float waitUntil;
        internal int startFrame;
        internal bool finished;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>An IEnumerator whose MoveNext is keepWaiting: a coroutine yielding it waits while true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;

        public bool isDone => done;

        /// <summary>
        /// Progress only jumps from 0 to 1 here. Unity reports fractional values while the
        /// operation runs.
        /// </summary>
        public float progress => done ? 1f : 0f;
    }
}
