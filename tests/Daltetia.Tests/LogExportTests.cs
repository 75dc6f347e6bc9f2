using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Daltetia.Diagnostics;
using Daltetia.Diagnostics.Providers;
using Daltetia.Host.Providers;
using Daltetia.Session;
using LiteDB;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J35 log export outside debug mode: the Host's zipped log file manager, as the output flyout picks it, composed from
    /// the Host's catalogs with the log database in a temp folder. The zip goes to the user's logs folder, under a free name
    /// (an existing archive is kept); the test removes the one it made.
    /// </summary>
    public class LogExportTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-export-" + Guid.NewGuid().ToString("N"));
        readonly string _logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Daltetia", "logs");
        string[] _zips = new string[0];

        string[] Zips() => Directory.Exists(_logs) ? Directory.GetFiles(_logs, "*.zip") : new string[0];

        public void Dispose()
        {
            foreach (var zip in Zips().Except(_zips))
                File.Delete(zip);
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public async Task Outside_debug_mode_the_exported_zip_holds_the_log()
        {
            CurrentSessionConfiguration.IsDebugMode = false;
            _zips = Zips();
            var logDb = new LogDbFactory(Path.Combine(_dir, "System Engineer"));
            using (var container = new CompositionContainer(HostCatalog.Create(typeof(LogDbFactory).FullName), true))
            {
                container.ComposeExportedValue(logDb);
                container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
                container.GetExportedValue<ILoggingBootStrapProvider>().Execute();
                container.GetExportedValue<ILoggingProvider>().Start();

                await container.GetExportedValue<ZippedLogFileManager>().Open(false);
            }

            var zip = Zips().Except(_zips).Single();
            var copy = Path.Combine(_dir, "zipped.db");
            using (var archive = ZipFile.OpenRead(zip))
                archive.Entries.Single().ExtractToFile(copy);
            LogItem zipped, logged;
            using (var db = new LiteDatabase(copy))
                zipped = db.GetCollection<LogItem>().FindAll().First();
            using (var db = new LiteDatabase(logDb.DbFilePath))
                logged = db.GetCollection<LogItem>().FindAll().First();
            Assert.Equal(logged.Title, zipped.Title);
            Assert.Equal(logged.Details, zipped.Details);
        }
    }
}
