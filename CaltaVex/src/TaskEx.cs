using System;
using System.Threading;
using System.Threading.Tasks;

namespace CaltaVex
{
    /// <summary>
    /// Success/Error callbacks on a task, chained as <c>task.Success(a).Error(b)</c>. Each returns a
    /// task that ends the way the given task ended (same result, same fault), once its action has
    /// run, so the next call in the chain still sees the first task's outcome. An action that throws
    /// faults the returned task with its own exception instead.
    /// (In namespace CaltaVex these take precedence over ServiceStack.Text's Success/Error.)
    /// </summary>
    public static class TaskEx
    {
        /// <summary>Runs the action with the result when the task ran to completion.</summary>
        /// <param name="executeSynchronously">Run the action on the thread that completed the task.</param>
        /// <param name="options">Further continuation options; the "NotOn…"/"OnlyOn…" parts are
        /// implied by Success itself.</param>
        public static Task<T> Success<T>(this Task<T> task, Action<T> action, bool executeSynchronously = true, TaskContinuationOptions options = TaskContinuationOptions.OnlyOnRanToCompletion)
        {
            return task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion) action(t.Result);
                return t;
            }, CancellationToken.None, ContinuationOptions(executeSynchronously, options), TaskScheduler.Default).Unwrap();
        }

        /// <summary>Runs the action when the task ran to completion.</summary>
        public static Task Success(this Task task, Action action, bool executeSynchronously = true, TaskContinuationOptions options = TaskContinuationOptions.OnlyOnRanToCompletion)
        {
            return task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion) action();
                return t;
            }, CancellationToken.None, ContinuationOptions(executeSynchronously, options), TaskScheduler.Default).Unwrap();
        }

        /// <summary>
        /// Runs the action with the exception when the task faulted: the single inner exception of
        /// its AggregateException, or the AggregateException itself when it holds several. A
        /// cancelled task (such as an HTTP timeout) fails too, with a TaskCanceledException.
        /// </summary>
        public static Task<T> Error<T>(this Task<T> task, Action<Exception> action, bool executeSynchronously = true, TaskContinuationOptions options = TaskContinuationOptions.OnlyOnFaulted)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled) action(Unwrap(t));
                return t;
            }, CancellationToken.None, ContinuationOptions(executeSynchronously, options), TaskScheduler.Default).Unwrap();
        }

        /// <summary>As <see cref="Error{T}"/>, for a task without a result.</summary>
        public static Task Error(this Task task, Action<Exception> action, bool executeSynchronously = true, TaskContinuationOptions options = TaskContinuationOptions.OnlyOnFaulted)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled) action(Unwrap(t));
                return t;
            }, CancellationToken.None, ContinuationOptions(executeSynchronously, options), TaskScheduler.Default).Unwrap();
        }

        private static Exception Unwrap(Task task)
        {
            if (task.IsCanceled) return new TaskCanceledException(task);
            AggregateException flat = task.Exception.Flatten();
            return flat.InnerExceptions.Count == 1 ? flat.InnerExceptions[0] : flat;
        }

        /// <summary>
        /// The continuation always runs, so that it can pass the outcome on; which outcome runs the
        /// action is decided inside, so the "NotOn…" parts of the options are dropped here.
        /// </summary>
        private static TaskContinuationOptions ContinuationOptions(bool executeSynchronously, TaskContinuationOptions options)
        {
            options &= ~(TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);
            return executeSynchronously ? options | TaskContinuationOptions.ExecuteSynchronously : options;
        }
    }
}
