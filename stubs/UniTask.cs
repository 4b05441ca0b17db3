// Stand-in for UniTask (Cysharp.Threading.Tasks), which no registry here serves: UniTask and
// UniTask<T> as awaitable task-like return types backed by System.Threading.Tasks, a completion
// source, and awaiting a UnityWebRequestAsyncOperation (it ends when the request is done).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task mTask;

        internal UniTask(Task task) { mTask = task; }

        public TaskAwaiter GetAwaiter() => (mTask ?? Task.CompletedTask).GetAwaiter();
    }

    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> mTask;

        internal UniTask(Task<T> task) { mTask = task; }

        /// <summary>
        /// A default UniTask&lt;T&gt; holds no task, so awaiting it throws a NullReferenceException
        /// here. In UniTask, a default UniTask&lt;T&gt; counts as already completed with
        /// default(T).
        /// </summary>
        public TaskAwaiter<T> GetAwaiter() => mTask.GetAwaiter();
    }

    public struct UniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder mBuilder;

        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { mBuilder = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(mBuilder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => mBuilder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => mBuilder.SetStateMachine(stateMachine);

        public void SetResult() => mBuilder.SetResult();

        public void SetException(Exception exception) => mBuilder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => mBuilder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => mBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct UniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> mBuilder;

        public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T> { mBuilder = AsyncTaskMethodBuilder<T>.Create() };

        public UniTask<T> Task => new UniTask<T>(mBuilder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => mBuilder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => mBuilder.SetStateMachine(stateMachine);

        public void SetResult(T result) => mBuilder.SetResult(result);

        public void SetException(Exception exception) => mBuilder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => mBuilder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => mBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly TaskCompletionSource<T> mSource = new TaskCompletionSource<T>();

        public UniTask<T> Task => new UniTask<T>(mSource.Task);

        public bool TrySetResult(T result) => mSource.TrySetResult(result);
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>Ends when the request is done, failed or not: the caller reads its result.</summary>
        public static TaskAwaiter<UnityWebRequest> GetAwaiter(this UnityWebRequestAsyncOperation operation)
        {
            var request = operation.webRequest;
            // A failed request still ends normally here. UniTask instead throws
            // UnityWebRequestException when the result is a connection or protocol error.
            return request.completion.ContinueWith(_ => request, TaskScheduler.Default).GetAwaiter();
        }
    }
}
