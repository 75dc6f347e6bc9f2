/*
 * Audits layer synchronisation either as an awaited boolean under a timeout or with synchronised
 * and timed-out callbacks.
 */
using System;
using System.Threading.Tasks;

namespace Daltetia.IO
{
    public interface ILayerSynchronisationAuditor : IDisposable
    {
        Task<bool> Execute(TimeSpan timeoutPeriod);

        Task Start(
            TimeSpan timeoutPeriod,
            Action synchronised,
            Action timedOut);
    }
}
