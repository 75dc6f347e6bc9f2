/*
 * Turns a one-shot completion callback into an awaitable Task<bool>: the first Complete call sets
 * the result, and continuations run asynchronously instead of on the calling thread. Later calls
 * leave the result unchanged. Only the first duplicate is reported to the crash logger, along with
 * both the kept value and the new one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.IO.Providers
{
    internal class CompletionCallbackHandler : Almevio.NET.ICompletionCallback
    {
        private readonly TaskCompletionSource<bool> _tcs =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        private int _duplicatesIgnored;

        public Task<bool> CompletionTask => _tcs.Task;

        public void Complete(bool success)
        {
            if (_tcs.TrySetResult(success)) return;

            if (Interlocked.Increment(ref _duplicatesIgnored) == 1)
            {
                CountlyAnalytics.CrashLogger.LogException(
                    new InvalidOperationException("Connect completion callback invoked more than once"),
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "OriginalResult", _tcs.Task.Result.ToString() },
                        { "DuplicateResult", success.ToString() }
                    });
            }
        }
    }
}
