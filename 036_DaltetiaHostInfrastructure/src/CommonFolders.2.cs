/*
 * Resolves the per-user folders the host writes to: a UX subfolder under a base folder, and the
 * file dialog memo XML inside it.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.Host.Infrastructure
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class CommonFolders
    {
        private readonly string _baseFolder;

        private readonly DirectoryInfo _userExperience;
        public DirectoryInfo UserExperience
        {
            get
            {
                // The folder is created on demand whenever it is missing, so users of
                // FileDialogMemos can write into it without creating it themselves.
                if (!_userExperience.Exists)
                    Directory.CreateDirectory(_userExperience.FullName);

                return _userExperience;
            }
        }
        public FileInfo FileDialogMemos => new FileInfo(Path.Combine(UserExperience.FullName, "file.dialogs.xml"));

        internal CommonFolders(string baseFolder)
        {
            _baseFolder = baseFolder;

            _userExperience = new DirectoryInfo(Path.Combine(_baseFolder, "UX"));
        }

        /// <summary>
        /// The parameterless constructor roots the base folder two fixed subfolders below the
        /// roaming application data folder.
        /// </summary>
        public CommonFolders() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Northwind Acoustics", "System Engineer"))
        {
        }
    }
}
