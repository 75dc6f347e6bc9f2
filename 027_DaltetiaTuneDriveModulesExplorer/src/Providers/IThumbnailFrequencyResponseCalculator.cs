/*
 * Exposes a named collection of frequency responses for a thumbnail as read-only properties.
 */
using System;
using Daltetia.Graphing.Services;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers
{
    interface IThumbnailFrequencyResponseCalculator
    {
        String Name { get; }
        FrequencyResponseCollection FrequencyResponse { get; }
    }
}
