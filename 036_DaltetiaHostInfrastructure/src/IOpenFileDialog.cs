/*
 * Open-file dialog contract with a parameterless Show, plus async delegate types that take one
 * file name or a list of names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Daltetia.Host.Infrastructure;

public delegate Task OpenFileDelegate(string fileName);
public delegate Task OpenFilesDelegate(List<string> fileNames);

public interface IOpenFileDialog {
    void Show();
}
