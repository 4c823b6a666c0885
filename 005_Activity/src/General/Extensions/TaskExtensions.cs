/*
 * Lets an await stop waiting on a task when a token is cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace General.Extensions
{
    public static class TaskExtensions
    {
        public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken) {
            // A finished task is returned as is. Otherwise the continuation rethrows the
            // original's result or exception, and cancelling the token cancels only the returned
            // task, not the work behind it.
            return task.IsCompleted
                ? task
                : task.ContinueWith(completedTask => completedTask.GetAwaiter().GetResult(),
                    cancellationToken,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
        }
    }
}
