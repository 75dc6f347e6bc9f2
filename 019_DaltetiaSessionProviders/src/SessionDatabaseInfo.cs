/*
 * Gives the location of the session database: a fixed subfolder of the user's local application
 * data folder, and the sessions.1.db file inside it. Each import gets a new instance.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.Session.Providers
{
    
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed public class SessionDatabaseInfo
    {
        public SessionDatabaseInfo()
            : this(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                "System Engineer")) { }

        /// <summary>
        /// Only sets paths; neither the folder nor the file is created here.
        /// </summary>
        internal SessionDatabaseInfo(string path)
        {
            this.Directory = new DirectoryInfo(path);

            this.File = new FileInfo(Path.Combine(this.Directory.FullName, "sessions.1.db"));
        }

        public DirectoryInfo Directory { get; }
        public FileInfo File { get; }
    }
}
