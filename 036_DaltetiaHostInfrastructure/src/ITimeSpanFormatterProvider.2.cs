/*
 * Contract formatting a TimeSpan as a string.
 */
namespace Daltetia.Host.Infrastructure;

using System;

public interface ITimeSpanFormatterProvider
{
    string ToString(TimeSpan timespan);
}
