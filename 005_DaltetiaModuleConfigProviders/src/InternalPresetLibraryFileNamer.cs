/*
 * Builds a path for a new library file in the given folder, drawing names of the form "<guid>.db"
 * and retrying until no file with that name exists.
 */
using System;
using System.IO;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class InternalPresetLibraryFileNamer
    {
        public String Format(IDriveModuleLibraryFolderInfo folder)
        {
            while (true)
            {
                Guid filename = Guid.NewGuid();
                string format = String.Format("{0}.db", filename);
                String target = Path.Combine(folder.Directory.FullName, format);
                if (File.Exists(target)) continue;

                return target;
            }
        }
    }
}
