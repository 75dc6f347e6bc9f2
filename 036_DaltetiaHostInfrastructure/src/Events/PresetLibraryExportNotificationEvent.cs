/*
 * Sealed Prism event whose payload is an immutable info object pairing a module-config root folder
 * with a FileInfo, both fixed in the constructor.
 */
using System.IO;
using Prism.Events;
using Daltetia.ComponentName;
using ModuleCfgRootFolder = Daltetia.ModuleConfig.RootFolder;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class PresetLibraryExportNotificationEvent : PubSubEvent<PresetLibraryExportNotificationInfo>
    {
    }

    public sealed class PresetLibraryExportNotificationInfo
    {
        public ModuleCfgRootFolder Source { get; }
        public FileInfo FileInfo { get; }

        public PresetLibraryExportNotificationInfo(ModuleCfgRootFolder source, FileInfo fileInfo)
        {
            Source = source;
            FileInfo = fileInfo;
        }
    }
}
