/*
 * Resolves the per-user application data folders once per container, shared by every importer, and
 * exposes the file that stores the file-dialog memos.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.Host.Infrastructure {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class CommonFolders {
        private readonly string _baseFolder;
        private readonly DirectoryInfo _userExperience;
        
        public DirectoryInfo UserExperience {
            get {
                // The UX folder is created on each access if missing, so callers can write into it
                // without checking first.
                if(!_userExperience.Exists) {
                     Directory.CreateDirectory(_userExperience.FullName);
                }
                return _userExperience;
            }
        }

        public FileInfo FileDialogMemos {
            get {
                // Goes through UserExperience, so asking for this path also creates the parent
                // folder.
                return new FileInfo(Path.Combine(UserExperience.FullName,"file.dialogs.xml"));
            }
        }

        internal CommonFolders(string baseFolder) {
            _baseFolder= baseFolder;
            _userExperience = new DirectoryInfo(Path.Combine(_baseFolder, "UX"));
        }

        /// <summary>
        /// The default base is a fixed two-level subfolder of the roaming ApplicationData folder,
        /// joined with the platform separator.
        /// </summary>
        public CommonFolders() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), $@"Northwind Acoustics{System.IO.Path.DirectorySeparatorChar}System Engineer")) {}
    }
}
