/*
 * Contract for a cancellable background task with a title and summary, Start and CleanUp methods,
 * and a result view model, reporting integer progress, messages, completion, cancellation and
 * failure through settable callbacks.
 */
using System;
using System.Threading;

namespace Daltetia.Host.Infrastructure.ViewModel
{
    public interface ISequentialBackgroundTask
    {
        string Title { get; }
        string Summary { get; }

        void Start(CancellationToken token);
        void CleanUp();

        object ResultViewModel { get; }

        /// <summary>
        /// These callbacks are delegate properties rather than events, so each one holds a single
        /// handler and setting it replaces the previous one.
        /// </summary>
        Action<int> ProgressChanged { get; set; }
        Action<string> ProgressMessageChanged { get; set; }
        Action Completed { get; set; }
        Action Cancelled { get; set; }
        Action Failed { get; set; }
    }
}
