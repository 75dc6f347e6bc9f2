namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event used to convey the information neccessary to export a folder & all its subfolders and presets
/// to JSON format and save it to a BZip archive on disk.
/// </summary>
public sealed class PresetLibraryFolderExportNotificationEvent : PubSubEvent<PresetLibraryFolderExportNotificationInfo>
{
}
