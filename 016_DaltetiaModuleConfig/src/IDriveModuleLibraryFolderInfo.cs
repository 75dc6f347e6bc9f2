/*
 * Pairs a DirectoryInfo with an Environment.SpecialFolder value.
 */
using System;
using System.IO;

namespace Daltetia.ModuleConfig
{
    public interface IDriveModuleLibraryFolderInfo
    {
        DirectoryInfo Directory { get; }

        Environment.SpecialFolder FolderType { get; }
    }
}
