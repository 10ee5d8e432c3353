// Engine stand-in (not Unity): the player loop. Each frame moves simulated time by a fixed step and
// runs Start, Update, coroutines, Invoke timers, animators and tweens, 2D triggers, LateUpdate,
// end-of-frame coroutines, then destroys and scene loads. Work handed back from other threads (web
// requests) is finished before time moves on.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, atEndOfFrame;
        float resumeAt = -1;
        Coroutine waitingFor;
        int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop() { done = true; }

        internal bool Ready(bool endOfFrame)
        {
            // A coroutine that has already stepped this frame is skipped. One that yields
            // WaitForEndOfFrame during Update therefore resumes at the end of the next frame in
            // this stub, unlike Unity, which resumes it at the end of the same frame.
            if (done || lastFrame == Time.frameCount || atEndOfFrame != endOfFrame) return false;
            if (waitingFor != null) return waitingFor.done;
            return Time.time >= resumeAt;
        }

        internal void Step()
        {
            lastFrame = Time.frameCount;
            atEndOfFrame = false;
            resumeAt = -1;
            waitingFor = null;
            while (!done && stack.Count > 0)
            {
                bool moved;
                try
                {
                    moved = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = stack.Peek().Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                else if (current is WaitForEndOfFrame) atEndOfFrame = true;
                else if (current is Coroutine other) waitingFor = other;
                // Any other yielded value, including null, an AsyncOperation or a WWW, resumes on
                // the next frame in this stub. Unity instead holds a coroutine that yields an
                // AsyncOperation or a WWW until that operation is done.
                return;
            }
            done = true;
        }
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime is set by RunFrame to fixedStep times timeScale, unlike Unity, where it
        /// follows the real time between frames.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1;
    }

    /// <summary>The stand-in's own driver, used by the host example and the tests.</summary>
    public static class PlayerLoop
    {
        /// <summary>Simulated seconds per frame.</summary>
        public static float fixedStep = 1f / 30f;
        public static bool isQuitting { get; private set; }

        internal static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Action> frameSteps = new List<Action>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();
        static int pendingOperations;
        static readonly object pendingLock = new object();
        internal static Action endOfFrameAction;

        internal class Invocation
        {
            public readonly MonoBehaviour owner;
            public readonly string method;
            public readonly float time;
            public Invocation(MonoBehaviour owner, string method, float time) { this.owner = owner; this.method = method; this.time = time; }
        }

        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void Track(Behaviour b) { behaviours.Add(b); }

        /// <summary>Work started off the main thread; the loop waits for it before time moves on.</summary>
        internal static void BeginOperation() { Interlocked.Increment(ref pendingOperations); }

        /// <summary>Ends an operation, handing its result to the main thread.</summary>
        internal static void EndOperation(Action onMainThread)
        {
            mainThreadActions.Enqueue(onMainThread);
            lock (pendingLock)
            {
                pendingOperations--;
                Monitor.PulseAll(pendingLock);
            }
        }

        /// <summary>Work from another thread (the host's console), run at the start of the next frame.</summary>
        public static void Post(Action action)
        {
            mainThreadActions.Enqueue(action);
        }

        static void RunPendingWork()
        {
            lock (pendingLock)
            {
                while (pendingOperations > 0) Monitor.Wait(pendingLock);
            }
            while (mainThreadActions.TryDequeue(out Action action)) Guard(action);
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            return behaviours.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();
        }

        public static void RunFrame()
        {
            RunPendingWork();
            Time.frameCount++;
            Time.deltaTime = fixedStep * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.NextFrame();

            foreach (MonoBehaviour b in Live())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                b.CallLifecycle("Start");
            }
            foreach (MonoBehaviour b in Live())
            {
                if (b.started && b.isActiveAndEnabled) b.CallLifecycle("Update");
            }
            StepCoroutines(false);
            foreach (Invocation i in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (!i.owner.destroyed) i.owner.CallMessage(i.method, null);
            }
            foreach (Action step in frameSteps.ToList()) Guard(step);
            Physics2D.StepTriggers();
            foreach (MonoBehaviour b in Live())
            {
                if (b.started && b.isActiveAndEnabled) b.CallLifecycle("LateUpdate");
            }
            StepCoroutines(true);
            RunPendingWork();
            FlushDestroyed();
            Action endOfFrame = endOfFrameAction;
            endOfFrameAction = null;
            if (endOfFrame != null) Guard(endOfFrame);
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed) c.done = true;
                else if (c.Ready(endOfFrame)) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs frames until the condition holds; false if it still doesn't after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames && !isQuitting; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !isQuitting; i++) RunFrame();
        }

        public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / fixedStep)); }

        /// <summary>The start command's loop: frames at real-time pace until Application.Quit.</summary>
        public static void RunRealTime()
        {
            while (!isQuitting)
            {
                long frameStart = clock.ElapsedMilliseconds;
                RunFrame();
                int wait = (int)(fixedStep * 1000 - (clock.ElapsedMilliseconds - frameStart));
                if (wait > 0) Thread.Sleep(wait);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void FlushDestroyed()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) go.Deactivate();
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                go.transform.SetParentRaw(null);
                go.destroyed = true;
                gameObjects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && c.gameObject.activeInHierarchy) b.OnBecameInactive();
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.awoken) b.CallLifecycle("OnDestroy");
            c.destroyed = true;
            behaviours.Remove(c as Behaviour);
        }

        /// <summary>Destroys every object not kept across scene loads (DontDestroyOnLoad).</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) DestroyNow(go);
        }

        /// <summary>Application.Quit: OnApplicationQuit to every behaviour, then the loop ends.</summary>
        internal static void Quit()
        {
            if (isQuitting) return;
            foreach (MonoBehaviour b in behaviours.OfType<MonoBehaviour>().ToList()) b.CallMessage("OnApplicationQuit", null);
            isQuitting = true;
        }

        /// <summary>Tests: forget every object and timer, as a fresh process would.</summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToList()) go.destroyed = true;
            foreach (Behaviour b in behaviours) b.destroyed = true;
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            endOfFrameAction = null;
            isQuitting = false;
            Time.timeScale = 1;
            UnityEngine.Advertisements.Advertisement.Reset();
            RunPendingWork();
        }
    }
}
