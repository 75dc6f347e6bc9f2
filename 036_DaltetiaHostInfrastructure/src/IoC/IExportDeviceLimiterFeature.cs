/*
 * Metadata for exported limiter features that carries the same model, interface-range and
 * display-order members as the device feature metadata, but has a LimiterArchetype in place of
 * Dante support, followed by the five archetype values.
 */
namespace Daltetia.Host.Infrastructure.IoC
{
    using System;
    using Daltetia.Session.Device.Limiter;
    using Daltetia.Tune.Charting;

    public interface IExportDeviceLimiterFeatureMetadata {
        SupportedModelTypes[] SupportedModels { get; }
        int MinInterfaceNo { get; }
        int MaxInterfaceNo { get; }
        int DisplayOrder { get; }
        
        LimiterArchetype Type { get; }
    }

    /// <summary>
    /// Members take implicit values 0 to 4 in declaration order, so inserting a member shifts the
    /// value of every member after it.
    /// </summary>
    public enum LimiterArchetype {
        Xmax,
        Vx,
        Tmax,
        AscAmpGain,
        AscVx,
    }
}
