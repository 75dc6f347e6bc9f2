namespace Daltetia.Host.Infrastructure.Events;

using System.IO;
using Daltetia.ModuleConfig;

/// <summary>
/// Contains the source (<see cref="Folder"/> or <see cref="RootFolder"/>) and the <see cref="FileInfo"/> from
/// a <see cref="RootFolder"/> archive to export to.
/// </summary>
public sealed class PresetLibraryExportNotificationInfo
{
    /// <summary>
    /// Gets the source <see cref="RootFolder"/>.
    /// </summary>
    public RootFolder Source { get; }

    /// <summary>
    /// Gets the information about the archive file name and location.
    /// </summary>
    public FileInfo FileInfo { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PresetLibraryExportNotificationInfo"/> class.
    /// </summary>
    /// <param name="source">The source <see cref="RootFolder"/> to be archived.</param>
    /// <param name="fileInfo">The information about the archive file name and location.</param>
    public PresetLibraryExportNotificationInfo(RootFolder source, FileInfo fileInfo)
    {
        // No null check is made here; a null source or file info is stored as given.
        this.Source = source;
        // The archive written is the file this info names, so callers must pass a path they want
        // overwritten or created.
        this.FileInfo = fileInfo;
    }
}
