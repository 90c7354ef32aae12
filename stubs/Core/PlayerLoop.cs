// Stand-in for the Unity engine's frame loop (not Unity's code). The host calls Step or Run: each frame
// advances Time, feeds queued input, runs Start/Update, resumes awaited continuations and coroutines,
// runs LateUpdate, then destroys what Destroy queued and loads a scene LoadScene asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Action> nextFrame = new List<Action>();
        internal static readonly List<Func<bool>> pollers = new List<Func<bool>>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly FrameContext context = new FrameContext();

        /// <summary>
        /// Each step gives Time.BeginFrame this same fixed length, whereas Unity's frame time
        /// follows how long the frame really took.
        /// </summary>
        public static float frameTime = 1f / 60f;

        /// <summary>Makes this thread the main thread, so awaited code resumes inside the frames.</summary>
        public static void Install() => SynchronizationContext.SetSynchronizationContext(context);

        /// <summary>Destroys every object and puts time, input, screen and scenes back to their start.</summary>
        public static void Reset()
        {
            Install();
            foreach (var go in objects.ToArray()) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            nextFrame.Clear();
            pollers.Clear();
            destroyQueue.Clear();
            context.Clear();
            Time.Reset();
            Screen.SetResolution(1920, 1080, true);
            InputSystem.InputSystem.Reset();
            SceneManager.Reset();
            Application.Reset();
        }

        public static void Run(int frames)
        {
            for (var i = 0; i < frames; i++) Step();
        }

        /// <summary>
        /// A step here runs no FixedUpdate, physics, animation or rendering, all of which Unity's
        /// frame includes.
        /// </summary>
        public static void Step()
        {
            Install();
            Time.BeginFrame(frameTime);
            var deferred = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (var action in deferred) action();
            InputSystem.InputSystem.Update();

            var live = behaviours.ToArray();
            foreach (var behaviour in live)
            {
                if (behaviour.running && !behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.RunMessage("Start");
                }
            }
            foreach (var behaviour in live)
            {
                if (behaviour.running) behaviour.RunMessage("Update");
            }
            context.Drain();
            foreach (var poller in pollers.ToArray())
            {
                if (poller()) pollers.Remove(poller);
            }
            foreach (var coroutine in coroutines.ToArray())
            {
                var owner = coroutine.owner;
                if (owner.destroyed || !owner.gameObject.activeInHierarchy || !coroutine.routine.MoveNext()) coroutines.Remove(coroutine);
            }
            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.running) behaviour.RunMessage("LateUpdate");
            }
            context.Drain();
            var doomed = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (var obj in doomed) DestroyNow(obj);
            SceneManager.FinishLoad();
            context.Drain();
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj != null && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var part in go.components.ToArray()) DestroyNow(part);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Behaviour behaviour)
            {
                if (behaviour.running)
                {
                    behaviour.running = false;
                    behaviour.RunMessage("OnDisable");
                }
                if (behaviour.awoken) behaviour.RunMessage("OnDestroy");
                behaviours.Remove(behaviour);
            }
            if (obj is Component component) component.gameObject.components.Remove(component);
            obj.destroyed = true;
        }

        internal static IEnumerable<GameObject> roots => objects.Where(o => o.transform.parent == null);

        /// <summary>
        /// Runs posted continuations on the frame loop, as the engine's main-thread context does; what
        /// they throw is logged, as for async void methods in the engine.
        /// </summary>
        class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            /// <summary>
            /// Send runs the callback at once on the calling thread, even off the main thread,
            /// whereas Unity's context waits for the main thread to run it there.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            internal void Clear() => queue.Clear();

            internal void Drain()
            {
                while (queue.Count > 0)
                {
                    var (callback, state) = queue.Dequeue();
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
