namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.ModuleConfig;

/// <summary>
/// Event bus token for the signalling the Master Library JSON file is available for use.
/// </summary>
public sealed class MasterLibraryInstalledEvent : PubSubEvent<IMasterDriveModulePresetLibraryProvider>
{
}
