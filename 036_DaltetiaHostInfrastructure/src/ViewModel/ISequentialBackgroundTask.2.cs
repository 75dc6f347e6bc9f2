/*
 * Contract for a background job with a title, a summary and a result, which reports progress,
 * messages and how it ended through settable callbacks.
 */
using System;
using System.Threading;

namespace Daltetia.Host.Infrastructure.ViewModel
{
    public interface ISequentialBackgroundTask
    {
        string Title { get; }
        string Summary { get; }
        /// <summary>
        /// The token passed here lets the caller cancel the job.
        /// </summary>
        void Start(CancellationToken token);
        void CleanUp();

        object ResultViewModel { get; }
        Action<int> ProgressChanged { get; set; }
        Action<string> ProgressMessageChanged { get; set; }

        Action Completed { get; set; }
        Action Cancelled { get; set; }
        Action Failed { get; set; }
    }
}
