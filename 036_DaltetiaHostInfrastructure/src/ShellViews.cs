/*
 * Enum of nine shell views, implicitly numbered 0 to 8.
 */
namespace Daltetia.Host.Infrastructure;

public enum ShellViews {
    UserPresets,
    DevicePresets,
    Setup,
    Perform,
    Tune,
    OemPresets,
    Sessions,
    Network,
    FullMode
}
