/*
 * Read-only contract for the folder, filter index and file name chosen in a save dialog.
 */
namespace Daltetia.Host.Infrastructure;

using System.IO;

public interface ISaveFileDialogSetup
{
    DirectoryInfo SelectedFolder { get; }
    int SelectedFilterIndex { get; }
    string SelectedFileName { get; }
}
