// Stand-in for the Unity engine's player loop: written from the callers in this repository, not the engine itself.
//
// HOST HOOK. Nothing runs by itself: a host drives the frames.
//   EngineLoop.Tick()                 one frame of 1/60 s (Tick(deltaTime) for another step)
//   EngineLoop.RunFrames(n)           n frames; RunUntil(condition, maxFrames) runs frames until condition holds
//   EngineLoop.RegisterScene(name, build)  what SceneManager.LoadScene(name) creates: build runs inside the new
//                                     scene (objects it makes belong to it); build index = registration order
//   EngineLoop.SetFocus(bool), SetPause(bool)  the window gaining/losing focus, the app paused/resumed
//                                     (OnApplicationFocus/OnApplicationPause to every behaviour); both run in the
//                                     loop's context (below), as on the engine's main thread
//   Application.OpenDeepLink(url)     the app opened by a link (absoluteURL, deepLinkActivated), in the loop's context
//   Application.Quit()                OnApplicationQuit, then every object destroyed; Application.QuitRequested
//                                     (and ExitCode) tell the host to stop
//   EngineLoop.Reset()                destroys every object and forgets scenes, timers and coroutines
// A frame: pending Start messages, FixedUpdate, Update, coroutines waiting for a frame/time/other coroutine/async
// operation, Invoke timers, LateUpdate, coroutines waiting for WaitForEndOfFrame, delayed Destroy calls, objects
// destroyed during the frame, then scene loads asked for during the frame.
// While a frame runs, the thread's SynchronizationContext is the loop's own, as on the engine's main thread: an
// `await` begun inside a frame continues inside a later frame (after Update), not on a pool thread.
// Messages (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy …) are found by
// reflection, public or not; a Start that returns IEnumerator runs as a coroutine. An exception thrown by a
// message or a coroutine is logged with Debug.LogException, as the engine does, and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> Destroys = new List<(Object, float)>();
        private static readonly List<InvokeTimer> Invokes = new List<InvokeTimer>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<Action> EndOfFrameActions = new List<Action>();

        public static bool InFrame { get; private set; }

        private static readonly FrameContext Context = new FrameContext();

        // Continuations posted from any thread run on the ticking thread in the next frame.
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            public void RunPosted()
            {
                var count = _posted.Count;
                for (var i = 0; i < count && _posted.TryDequeue(out var work); i++)
                    Guard(() => work.callback(work.state));
            }
        }

        public static void Tick() => Tick(1f / 60f);

        public static void Tick(float deltaTime)
        {
            if (InFrame) throw new InvalidOperationException("EngineLoop.Tick called from inside a frame.");
            InFrame = true;
            var previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                Time.Advance(deltaTime);
                foreach (var mb in Snapshot())
                    if (!mb.Started && mb.Enabled && mb.isActiveAndEnabled)
                    {
                        mb.Started = true;
                        SendMessage(mb, "Start");
                    }
                foreach (var mb in Snapshot()) if (Runs(mb)) SendMessage(mb, "FixedUpdate");
                Resume(Coroutine.Wait.Fixed);
                foreach (var mb in Snapshot()) if (Runs(mb)) SendMessage(mb, "Update");
                Resume(Coroutine.Wait.Frame);
                Context.RunPosted();
                RunInvokes();
                foreach (var mb in Snapshot()) if (Runs(mb)) SendMessage(mb, "LateUpdate");
                Resume(Coroutine.Wait.EndOfFrame);
                foreach (var d in Destroys.Where(d => d.at <= Time.time).ToArray())
                {
                    Destroys.Remove(d);
                    Object.DestroyNow(d.obj);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
                InFrame = false;
            }
            var actions = EndOfFrameActions.ToArray();
            EndOfFrameActions.Clear();
            foreach (var a in actions) Guard(a);
        }

        public static void RunFrames(int count) => RunFrames(count, 1f / 60f);

        public static void RunFrames(int count, float deltaTime)
        {
            for (var i = 0; i < count; i++) Tick(deltaTime);
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float deltaTime = 1f / 60f)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Tick(deltaTime);
            }
            return condition();
        }

        public static void RegisterScene(string sceneName, Action build) => SceneManager.Register(sceneName, build);

        public static void SetFocus(bool focused) => InLoopContext(() =>
        {
            Application.SetFocus(focused);
            Broadcast("OnApplicationFocus", focused);
        });

        public static void SetPause(bool paused) => InLoopContext(() => Broadcast("OnApplicationPause", paused));

        // A host hook between frames runs as on the engine's main thread: an `await` begun in it continues in a later
        // frame, and a throw from an `async void` continuation is logged there, as one from a message is.
        internal static void InLoopContext(Action hook)
        {
            var previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try { Guard(hook); }
            finally { SynchronizationContext.SetSynchronizationContext(previousContext); }
        }

        public static void Reset()
        {
            DestroyAll();
            GameObject.All.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            Destroys.Clear();
            Invokes.Clear();
            EndOfFrameActions.Clear();
            SceneManager.ResetScenes();
        }

        internal static void DestroyAll()
        {
            foreach (var go in GameObject.All.ToArray()) if (go && go.transform.parent == null) Object.DestroyNow(go);
        }

        // Sends a message to every behaviour that has been awoken (active objects), as the player does.
        internal static void Broadcast(string message, object value = null)
        {
            foreach (var mb in Snapshot()) if (!mb.Dead && !mb._destroyed) SendMessage(mb, message, value);
        }

        private static bool Runs(MonoBehaviour mb) => mb.Started && mb.Enabled && !mb.Dead && !mb._destroyed;

        private static MonoBehaviour[] Snapshot() => Behaviours.ToArray();

        internal static void Register(MonoBehaviour mb) { if (!Behaviours.Contains(mb)) Behaviours.Add(mb); }
        internal static void Unregister(MonoBehaviour mb) => Behaviours.Remove(mb);

        internal static void DestroyLater(Object obj, float t) => Destroys.Add((obj, Time.time + t));

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (Methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            Methods[key] = found;
            return found;
        }

        // Sends a message (a method found by name, with no argument or the one given); false when none is found.
        internal static bool SendMessage(object target, string name, object value = null)
        {
            var m = FindMethod(target.GetType(), name, 0);
            object[] args = null;
            if (value != null || m == null)
            {
                var m1 = FindMethod(target.GetType(), name, 1);
                if (m1 != null) { m = m1; args = new[] { value }; }
            }
            if (m == null) return false;
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co != null && co.Owner == owner) Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in Coroutines.Where(c => c.Owner == owner && c.Root == routine).ToArray()) Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (var co in Coroutines.Where(c => c.Owner == owner && c.MethodName == methodName).ToArray()) Finish(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in Coroutines.Where(c => c.Owner == owner).ToArray()) Finish(co);
        }

        private static void Finish(Coroutine co)
        {
            co.Done = true;
            co.Stack.Clear();
            Coroutines.Remove(co);
        }

        private static void Resume(Coroutine.Wait phase)
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (co.Done) continue;
                if (co.Owner == null || co.Owner.Dead || !co.Owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                var ready = co.Waiting switch
                {
                    Coroutine.Wait.Frame => phase == Coroutine.Wait.Frame && Time.frameCount >= co.ResumeFrame,
                    Coroutine.Wait.Time => phase == Coroutine.Wait.Frame && Time.time >= co.ResumeTime,
                    Coroutine.Wait.Other => phase == Coroutine.Wait.Frame && co.Other.Done,
                    Coroutine.Wait.Async => phase == Coroutine.Wait.Frame && co.Async.isDone,
                    _ => co.Waiting == phase && Time.frameCount >= co.ResumeFrame,
                };
                if (ready) Step(co);
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                if (co.Stack.Count == 0) { Finish(co); return; }
                var top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.Done) return;
                if (!moved) { co.Stack.Pop(); continue; }
                var y = top.Current;
                co.ResumeFrame = Time.frameCount + 1;
                switch (y)
                {
                    case WaitForSeconds ws: co.Waiting = Coroutine.Wait.Time; co.ResumeTime = Time.time + ws.Seconds; return;
                    case WaitForEndOfFrame _: co.Waiting = Coroutine.Wait.EndOfFrame; co.ResumeFrame = InFrame ? Time.frameCount : Time.frameCount + 1; return;
                    case WaitForFixedUpdate _: co.Waiting = Coroutine.Wait.Fixed; return;
                    case Coroutine other: co.Waiting = Coroutine.Wait.Other; co.Other = other; if (other.Done) continue; return;
                    case AsyncOperation op: co.Waiting = Coroutine.Wait.Async; co.Async = op; if (op.isDone) continue; return;
                    case IEnumerator nested: co.Stack.Push(nested); continue;
                    default: co.Waiting = Coroutine.Wait.Frame; return;
                }
            }
        }

        // ---- Invoke / InvokeRepeating ----
        private sealed class InvokeTimer
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At, Repeat;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat) =>
            Invokes.Add(new InvokeTimer { Owner = owner, Method = method, At = Time.time + time, Repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour owner, string method = null) =>
            Invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            Invokes.Any(i => i.Owner == owner && (method == null || i.Method == method));

        private static void RunInvokes()
        {
            foreach (var i in Invokes.ToArray())
            {
                if (!Invokes.Contains(i) || Time.time < i.At) continue;
                if (!i.Owner || i.Owner.Dead) { Invokes.Remove(i); continue; }
                if (i.Repeat > 0f) i.At += i.Repeat;
                else Invokes.Remove(i);
                if (i.Owner.isActiveAndEnabled || i.Repeat <= 0f) SendMessage(i.Owner, i.Method);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Time, EndOfFrame, Fixed, Other, Async }

        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal string MethodName;
        internal bool Done;
        internal Wait Waiting;
        internal int ResumeFrame;
        internal float ResumeTime;
        internal Coroutine Other;
        internal AsyncOperation Async;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
                var wait = Time.realtimeSinceStartup < _until;
                if (!wait) _until = -1f;
                return wait;
            }
        }

        public override void Reset() => _until = -1f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    // An operation that finishes later (scene loads, resource requests): done when isDone; coroutines may yield it.
    public class AsyncOperation : YieldInstruction
    {
        private bool _isDone;
        private Action<AsyncOperation> _completed;

        public bool isDone => _isDone;
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (_isDone) value?.Invoke(this); else _completed += value; }
            remove => _completed -= value;
        }

        internal void Complete()
        {
            if (_isDone) return;
            progress = 1f;
            _isDone = true;
            var c = _completed;
            _completed = null;
            c?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object Result;
        public Object asset => Result;
    }
}
