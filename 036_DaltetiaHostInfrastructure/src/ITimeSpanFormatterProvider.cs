/*
 * Contract that formats a TimeSpan as a string; its ToString overloads object.ToString, and the
 * TimeSpan argument selects it.
 */
using System;

namespace Daltetia.Host.Infrastructure
{
    public interface ITimeSpanFormatterProvider {
        string ToString(TimeSpan timespan);
    }
}
