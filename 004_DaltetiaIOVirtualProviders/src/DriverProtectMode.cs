namespace Daltetia.IO.Virtual.Providers;

/// <summary>
/// Selects which simulated-meter behaviour the virtual device uses.
/// </summary>
internal enum DriverProtectMode
{
    /// <summary>
    /// UniformRandom is the zero value, so default(DriverProtectMode) yields it.
    /// </summary>
    UniformRandom,

    MostlyIdle,

    GatedEnvelope,

    Off,
}
