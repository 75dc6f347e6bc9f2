namespace Daltetia.Host.Infrastructure;

/// <summary>
/// Available views for the Shell window.
/// </summary>
public enum ShellViews
{
    /// <summary>
    /// Shows the User Library contents.
    /// </summary>
    UserPresets,

    /// <summary>
    /// Shows the device presets.
    /// </summary>
    DevicePresets,

    /// <summary>
    /// Shows the discovered devices on the network.
    /// </summary>
    Setup,

    /// <summary>
    /// Shows the current state of the Driver Module.
    /// </summary>
    Perform,

    /// <summary>
    /// Shows the group content and input/outputs.
    /// </summary>
    Tune,

    /// <summary>
    /// Shows the Oem Library contents.
    /// </summary>
    OemPresets,

    /// <summary>
    /// Shows the sessions.
    /// </summary>
    Sessions,

    /// <summary>
    /// Shows the Ethernet configuration menu.
    /// </summary>
    Network,

    /// <summary>
    /// Carries no doc comment; its meaning as a shell view rests on the handlers of
    /// ShellViewChangedEvent.
    /// </summary>
    FullMode,
}
