using System;
using System.ComponentModel.Composition;
using LiteDB;

namespace Daltetia.Diagnostics.Providers
{
    /// <summary>
    /// Opens the application log database, log.db in a "System Engineer" folder under the user's
    /// local application data. Shared, so the logging provider and the bootstrap use one path.
    /// </summary>
    [Export(typeof(LogDbFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class LogDbFactory
    {
        [ImportingConstructor]
        public LogDbFactory()
            : this(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "System Engineer"))
        {
        }

        public LogDbFactory(string path)
        {
            Path = path;
            DbFilePath = System.IO.Path.Combine(Path, "log.db");
        }

        public string Path { get; }

        public string DbFilePath { get; }

        /// <summary>
        /// Opens log.db under Path, creating the file if needed.
        /// </summary>
        public ILiteDatabase Open() => new LiteDatabase(DbFilePath);
    }
}
