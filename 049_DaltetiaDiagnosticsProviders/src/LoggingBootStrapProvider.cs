/*
 * Prepares the log database at start-up. When the folder is missing it creates the folder and
 * opens the database once; otherwise it deletes records older than 365 days, logs a Debug entry
 * about the purge and rebuilds the database on a background task. If the open or purge throws, the
 * database file is copied aside under a numbered .err name, deleted and opened again fresh.
 */
using System.ComponentModel.Composition;
using LiteDB;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Daltetia.Diagnostics.Providers
{
    [Export(typeof(ILoggingBootStrapProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class LoggingBootStrapProvider 
        : ILoggingBootStrapProvider
    {
        private readonly LogDbFactory _dbFact;
        [ImportingConstructor]
        public LoggingBootStrapProvider(LogDbFactory dbFactory)
        {
            _dbFact = dbFactory;
        }

        public void Execute()
        {
            if (Directory.Exists(_dbFact.Path) == false)
            {
                Directory.CreateDirectory(_dbFact.Path);

                //create the database
                using (_dbFact.Open())
                {
                }
            }
            else
            {
                try
                {
                    var purgeTime = DateTime.Now.AddDays(-365);
                    var shouldShrink = false;

                    using (var db = _dbFact.Open())
                    {
                        var col = db.GetCollection<LogItem>();
                        // The index on Timestamp serves the DeleteMany filter that follows.
                        col.EnsureIndex("Timestamp");
                        var count = col.DeleteMany(i => i.Timestamp < purgeTime);

                        // Only a purge that removed records writes the summary item and schedules
                        // a rebuild.
                        if (count != 0)
                        {
                            var newItem = new LogItem
                            {
                                Timestamp = DateTime.Now,
                                Details = $"Purged {count} records that were {-365} days old.",
                                Title = "Purge completed",
                                Severity = LogItemSeverity.Debug
                            };
                            col.Insert(newItem);
                            shouldShrink = true;
                        }
                    }

                    if (shouldShrink)
                    {
                        // The rebuild opens its own connection after the first is disposed; the
                        // task is not awaited and its errors are discarded, so Execute neither
                        // waits for it nor fails from it.
                        Task.Run(() =>
                        {
                            try
                            {
                                using (var db = _dbFact.Open())
                                {
                                    db.Rebuild();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                }
                catch (Exception)
                {
                    var counter = 0;
                    var errName = string.Empty;

                    while (true)
                    {
                        // Probes names like "<DbFilePath>.err0", ".err1" and so on until one is
                        // free, so earlier copies are kept.
                        errName = string.Format("{0}.err{1}", _dbFact.DbFilePath, counter++);

                        if (File.Exists(errName))
                        {
                            continue;
                        }
                        break;
                    }

                    // The failed file is kept as a copy before deletion, and the open below then
                    // starts a new database at DbFilePath.
                    File.Copy(_dbFact.DbFilePath, errName, true);
                    File.Delete(_dbFact.DbFilePath);

                    using (_dbFact.Open())
                    {
                    }
                }
            }
        }
    }
}
