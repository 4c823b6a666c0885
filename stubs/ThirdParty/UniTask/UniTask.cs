// Stand-in for UniTask (Cysharp.Threading.Tasks: UniTask, UniTaskVoid, UnityWebRequestException): handed
// on to System.Threading.Tasks. A UniTask awaits its Task; an async UniTaskVoid method runs as a Task whose
// failure Forget() logs.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        private readonly Task _task;

        public UniTask(Task task)
        {
            _task = task;
        }

        internal Task AsTask() => _task ?? Task.CompletedTask;

        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, CancellationToken cancellationToken = default)
        {
            // Waits wall-clock time whatever ignoreTimeScale says. UniTask's default delay counts
            // scaled frame time, so Time.timeScale changes it there but not here.
            return new UniTask(Task.Delay(delayTimeSpan, cancellationToken));
        }

        /// <summary>Completes once <paramref name="predicate"/> holds, checked about once a frame.</summary>
        public static UniTask WaitUntil(Func<bool> predicate, CancellationToken cancellationToken = default)
        {
            return new UniTask(Poll(predicate, cancellationToken));
        }

        private static async Task Poll(Func<bool> predicate, CancellationToken cancellationToken)
        {
            while (!predicate())
            {
                await Task.Delay(16, cancellationToken);
            }
        }

        /// <summary>Completes when the first of the tasks completes.</summary>
        public static UniTask WhenAny(params UniTask[] tasks)
        {
            // Returns no index of the first task to finish, unlike UniTask's WhenAny, which gives
            // a UniTask<int>.
            return new UniTask(Task.WhenAny(Array.ConvertAll(tasks, t => t.AsTask())));
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        private readonly Task _task;

        internal UniTaskVoid(Task task)
        {
            _task = task;
        }

        /// <summary>Lets the method run on; a failure other than cancellation is logged.</summary>
        public void Forget()
        {
            // A failure is logged only if Forget is called. In UniTask, Forget does nothing, and
            // the failure goes to UniTaskScheduler either way.
            _task?.ContinueWith(t => UnityEngine.Debug.LogException(t.Exception.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private AsyncTaskMethodBuilder _inner;

        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { _inner = AsyncTaskMethodBuilder.Create() };

        public UniTaskVoid Task => new UniTaskVoid(_inner.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _inner.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _inner.SetStateMachine(stateMachine);

        public void SetResult() => _inner.SetResult();

        public void SetException(Exception exception) => _inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => _inner.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => _inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    /// <summary>A web request that ended in an error, with its result kind and response code.</summary>
    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest)
            : base(unityWebRequest.error)
        {
            Result = unityWebRequest.result;
            ResponseCode = unityWebRequest.responseCode;
        }

        public UnityWebRequest.Result Result { get; }

        public long ResponseCode { get; }
    }
}
