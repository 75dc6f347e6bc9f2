/*
 * Supplies the two preset library folders, one for each folder type, each made from a base folder
 * and a fixed three-level path beneath it. Every Create call builds both folder records afresh and
 * makes sure their directories exist, so the library creator and discovery can use them at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// The preset library folders: user libraries under the roaming application data folder,
    /// master (OEM) libraries under the machine-wide one, each in
    /// "Northwind Acoustics\System Engineer\Preset Libraries" (the beta databases that
    /// DbUpgradeStep1 moves here sit in "System Engineer\Preset Libraries"). Both folders are
    /// created when missing.
    /// </summary>
    [Export(typeof(IDriveModuleLibraryFoldersProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModuleLibraryFoldersProvider : IDriveModuleLibraryFoldersProvider
    {
        private readonly string _applicationDataFolder;
        private readonly string _commonApplicationDataFolder;

        public DriveModuleLibraryFoldersProvider()
            : this(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))
        {
        }

        /// <summary>
        /// Takes the two base folders directly, so roots other than the user's special folders can
        /// be used.
        /// </summary>
        internal DriveModuleLibraryFoldersProvider(string applicationDataFolder, string commonApplicationDataFolder)
        {
            _applicationDataFolder = applicationDataFolder;
            _commonApplicationDataFolder = commonApplicationDataFolder;
        }

        /// <summary>
        /// The machine-wide folder comes first and the user folder second. The callers shown either
        /// select by FolderType or take both folders, so the order does not decide which folder
        /// they use.
        /// </summary>
        public IReadOnlyCollection<IDriveModuleLibraryFolderInfo> Create()
        {
            return new List<IDriveModuleLibraryFolderInfo>
            {
                Folder(_commonApplicationDataFolder, Environment.SpecialFolder.CommonApplicationData),
                Folder(_applicationDataFolder, Environment.SpecialFolder.ApplicationData)
            }.AsReadOnly();
        }

        private static IDriveModuleLibraryFolderInfo Folder(string baseFolder, Environment.SpecialFolder folderType)
        {
            var directory = new DirectoryInfo(Path.Combine(baseFolder, "Northwind Acoustics", "System Engineer", "Preset Libraries"));
            // DirectoryInfo.Create does nothing when the directory already exists. It throws when
            // the directory cannot be made, for example without write access to the machine-wide
            // folder, and the whole Create call then fails.
            directory.Create();
            return new DriveModuleLibraryFolderInfo(directory, folderType);
        }

        private sealed class DriveModuleLibraryFolderInfo : IDriveModuleLibraryFolderInfo
        {
            public DriveModuleLibraryFolderInfo(DirectoryInfo directory, Environment.SpecialFolder folderType)
            {
                Directory = directory;
                FolderType = folderType;
            }

            public DirectoryInfo Directory { get; }

            public Environment.SpecialFolder FolderType { get; }
        }
    }
}
