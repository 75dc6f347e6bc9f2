/*
 * Save-dialog contracts: a parameterless Show, an async delegate that takes a file name, and a
 * setup interface that exposes the selected folder, filter index and file name.
 */
using System.IO;
using System.Threading.Tasks;

namespace Daltetia.Host.Infrastructure;

public delegate Task SaveFileDelegate(string fileName);

public interface ISaveFileDialog {
    void Show();
}

public interface ISaveFileDialogSetup {
    DirectoryInfo SelectedFolder { get;}
    int SelectedFilterIndex { get;}
    string SelectedFileName { get; }
}
