using System;
using System.Threading.Tasks;

namespace BrideMex.Common
{
    public static class TaskAsyncHelper
    {
        /// <summary>A task that has already completed.</summary>
        public static Task Empty
        {
            get { return Task.CompletedTask; }
        }

        public static Task Delay(TimeSpan timeOut)
        {
            return Task.Delay(timeOut);
        }

        /// <summary>A task already faulted with the given exception.</summary>
        public static Task FromError(Exception e)
        {
            return Task.FromException(e);
        }

        /// <summary>A task already faulted with the given exception.</summary>
        public static Task<T> FromError<T>(Exception e)
        {
            return Task.FromException<T>(e);
        }

        public static Task<T> FromResult<T>(T value)
        {
            return Task.FromResult(value);
        }

        /// <summary>
        /// Hands the task's AggregateException to the handler when the task faults. The returned
        /// task is that continuation: it completes once the handler has run (the fault counts as
        /// handled) and otherwise when the task has ended.
        /// </summary>
        public static Task Catch(this Task task, Action<AggregateException> handler)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted) handler(t.Exception);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// As <see cref="Catch(Task, Action{AggregateException})"/>; the continuation's result is the
        /// task's own result, or the default value when the task did not complete.
        /// </summary>
        public static Task<T> Catch<T>(this Task<T> task, Action<AggregateException> handler)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted) handler(t.Exception);
                return t.Status == TaskStatus.RanToCompletion ? t.Result : default(T);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
