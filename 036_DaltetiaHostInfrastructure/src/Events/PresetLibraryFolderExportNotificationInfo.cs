/*
 * Pairs a source folder with the archive file to export it to, and derives a slash-separated
 * display path from the folder's path elements.
 */
namespace Daltetia.Host.Infrastructure.Events;

using System.IO;
using System.Linq;
using System.Text;
using Daltetia.ModuleConfig;

public sealed class PresetLibraryFolderExportNotificationInfo
{
    public Folder Source { get; }
    public FileInfo FileInfo { get; }
    public string SourcePath
    {
        get
        {
            // The path is rebuilt on every read. The first element gets a double slash and later
            // ones a single slash, so names A, B, C give //A/B/C. An empty Path makes First throw.
            var sb = new StringBuilder();
            sb.Append($"//{this.Source.Path.First().Name}");
            this.Source.Path
                        .Skip(1)
                        .ToList()
                        .ForEach(s => sb.Append($"/{s.Name}"));
            return sb.ToString();
        }
    }

    public PresetLibraryFolderExportNotificationInfo(Folder source, FileInfo fileInfo)
    {
        this.Source = source;
        this.FileInfo = fileInfo;
    }
}
