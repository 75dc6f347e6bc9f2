/*
 * Formats a trace line prefixed with the local time to the millisecond, the current thread's
 * managed id in brackets, and the given assembly name.
 */
using System.Globalization;
using System.Threading;

namespace Daltetia.PodConst
{
    internal sealed class TimeStampTraceFormatter
    {
        public string Format(string assemblyName, string trace)
        {
            var now = System.DateTime.Now;
            return string.Format(
                CultureInfo.CurrentCulture,
                "{0:D2}:{1:D2}:{2:D2}.{3:D3} [{4:D2}] {5} {6}",
                now.Hour, now.Minute, now.Second, now.Millisecond,
                Thread.CurrentThread.ManagedThreadId,
                assemblyName, trace);
        }
        
    }
}
