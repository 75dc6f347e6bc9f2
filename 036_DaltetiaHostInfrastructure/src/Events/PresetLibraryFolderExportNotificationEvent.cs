/*
 * Sealed Prism event whose payload is an immutable pair of a module-config folder and a FileInfo,
 * both fixed in the constructor. SourcePath builds a text path from the folder's Path sequence: it
 * casts each element to NodeBase, prefixes the first name with "//", and joins the rest with "/".
 */
using System.IO;
using System.Linq;
using System.Text;
using Prism.Events;
using Daltetia.Branding;
using Daltetia.ComponentName;
using ModuleConfigFolder = Daltetia.ModuleConfig.Folder;
using ModuleConfigNodeBase = Daltetia.ModuleConfig.NodeBase;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class PresetLibraryFolderExportNotificationEvent : PubSubEvent<PresetLibraryFolderExportNotificationInfo>
    {
    }

    public sealed class PresetLibraryFolderExportNotificationInfo
    {
        public ModuleConfigFolder Source { get; }
        public FileInfo FileInfo { get; }

        public PresetLibraryFolderExportNotificationInfo(ModuleConfigFolder source, FileInfo fileInfo)
        {
            Source = source;
            FileInfo = fileInfo;
        }

        public string SourcePath {
            get {
                var sb = new StringBuilder();
                // For example, Path names Root, A and B give "//Root/A/B"; an empty Path makes
                // First() throw.
                sb.Append("//" + ((ModuleConfigNodeBase)Source.Path.First()).Name); // Root should be first, unless disconnected.
                Source.Path.Skip(1).ToList().ForEach(s => sb.Append("/" + ((ModuleConfigNodeBase)s).Name));
                return sb.ToString();
            }
        }
    }
}
