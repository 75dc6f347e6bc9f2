/*
 * Declares an action run against a client object and a working file.
 */
using System.IO;

namespace Daltetia.ModuleConfig;

public interface IExportPresetLibraryPostBuildProvider
{
    void Execute(object client, FileInfo workingFile);
}
