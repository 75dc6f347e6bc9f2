/*
 * Enum of four comparison outcomes; Success is zero and the others count up implicitly from it.
 */
using System;

namespace Daltetia.Host.Infrastructure.Comparison
{
    public enum ComparisonStatus {
        Success = 0,
        PartialMatch,
        Failed,
        TimedOut
    }
}
