/*
 * Gives the folder and file for the session database: sessions.1.db under "System Engineer" in the
 * local application data folder. NonShared creation means each CreateExport builds a new instance.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.Session.Providers
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SessionDatabaseInfo
    {
        public SessionDatabaseInfo()
            : this(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "System Engineer"))
        {
        }

        /// <summary>
        /// The database file always sits directly inside the given folder; neither the folder nor
        /// the file is created here.
        /// </summary>
        internal SessionDatabaseInfo(string path)
        {
            Directory = new DirectoryInfo(path);
            File = new FileInfo(
                Path.Combine(Directory.FullName, "sessions.1.db"));
        }

        public DirectoryInfo Directory { get; }

        public FileInfo File { get; }
    }
}
