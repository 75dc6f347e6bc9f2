/*
 * Runs the diagnostics providers against a log database in a unique temp folder. The container
 * holds the assembly's parts except any that export the LogDbFactory contract, plus this test's
 * own LogDbFactory and event aggregator. Start runs the logging bootstrap and then starts the
 * logger, and the tests publish entries on the shared aggregator. StopAndRead disposes the logger
 * before opening the database file directly with LiteDB, so each read happens after the logger is
 * gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using Daltetia.Diagnostics;
using Daltetia.Diagnostics.Providers;
using LiteDB;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J35 application log: Daltetia.Diagnostics.Providers composed by MEF as the Host does, with the log
    /// database in a temp folder in place of the user's one. The Host runs the logging start-up, starts the
    /// logger, and every Insert*Event published afterwards lands in log.db.
    /// </summary>
    public class DiagnosticsProvidersTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-log-" + Guid.NewGuid().ToString("N"));
        readonly LogDbFactory _logDb;
        readonly EventAggregator _events = new EventAggregator();
        readonly CompositionContainer _container;

        public DiagnosticsProvidersTests()
        {
            _logDb = new LogDbFactory(Path.Combine(_dir, "System Engineer"));
            // The filter drops every part with an export of this contract, so the instance
            // composed below is the only LogDbFactory and imports of it do not meet two exports.
            var factoryContract = AttributedModelServices.GetContractName(typeof(LogDbFactory));
            _container = new CompositionContainer(new FilteredCatalog(
                new AssemblyCatalog(typeof(LogDbFactory).Assembly),
                part => part.ExportDefinitions.All(e => e.ContractName != factoryContract)), true);
            _container.ComposeExportedValue(_logDb);
            _container.ComposeExportedValue<IEventAggregator>(_events);
        }

        public void Dispose()
        {
            // The container goes first so the parts it created are disposed before their folder is
            // deleted.
            _container.Dispose();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>The Host's start: the logging bootstrap, then the logger.</summary>
        ILoggingProvider Start()
        {
            _container.GetExportedValue<ILoggingBootStrapProvider>().Execute();
            var logger = _container.GetExportedValue<ILoggingProvider>();
            logger.Start();
            return logger;
        }

        /// <summary>Stops the logger (it stores everything queued first) and reads the log back.</summary>
        List<LogItem> StopAndRead(ILoggingProvider logger, Action<LiteDatabase> more = null)
        {
            ((IDisposable)logger).Dispose();
            // The callback gets the same open database, so it can read other collections or file
            // storage before the items are returned in Id order.
            using (var db = new LiteDatabase(_logDb.DbFilePath))
            {
                more?.Invoke(db);
                return db.GetCollection<LogItem>().FindAll().OrderBy(i => i.Id).ToList();
            }
        }

        static Exception Thrown(string message)
        {
            // Throwing and catching gives the exception a stack trace, which a merely constructed
            // exception lacks.
            try { throw new InvalidOperationException(message); }
            catch (Exception ex) { return ex; }
        }

        [Fact]
        public void Published_entries_are_stored_with_their_severity_and_errors_also_among_the_recent_ones()
        {
            var logger = Start();

            _events.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = "info", Details = "i" });
            _events.GetEvent<InsertWarningEvent>().Publish(new LogInformation { Title = "warning", Details = "w" });
            _events.GetEvent<InsertErrorEvent>().Publish(new LogInformation { Title = "error", Details = "e" });
            _events.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Title = "crash", Exception = Thrown("boom") });
            List<RecentLogItem> recent = null;
            var items = StopAndRead(logger, db => recent = db.GetCollection<RecentLogItem>().FindAll().ToList());

            // Start leaves one "Started" entry ahead of the published ones, so those begin at
            // index 1, and the exception event is expected as Fatal.
            Assert.Equal("Started", items[0].Title);
            Assert.Equal(new[] { "info Information", "warning Warning", "error Error", "crash Fatal" },
                items.Skip(1).Select(i => $"{i.Title} {i.Severity}"));
            Assert.Contains("boom", items[4].Details);
            // Only the error and the exception are expected among the recent items, each linked by
            // LogItemId to its entry, as items[3] shows for the error.
            Assert.Equal(new[] { "error", "crash" }, recent.OrderBy(r => r.LogItemId).Select(r => r.Title));
            Assert.Equal(items[3].Id, recent.Single(r => r.Title == "error").LogItemId);
        }

        [Fact]
        public void Entry_over_1024_characters_is_stored_shortened_and_flagged_with_the_full_text_in_file_storage()
        {
            var logger = Start();
            // Each of the 300 pieces is five characters, like "0204|", so the text is 1500
            // characters long and piece 204 starts at index 1020.
            var full = string.Concat(Enumerable.Range(0, 300).Select(i => $"{i:D4}|"));

            _events.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = "big", Details = full });
            // Exactly 1024 characters is the boundary case, expected to be kept whole and not
            // flagged.
            _events.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = "edge", Details = full.Substring(0, 1024) });
            string stored = null;
            var items = StopAndRead(logger, db =>
            {
                var id = db.GetCollection<LogItem>().FindOne(i => i.Title == "big").Id;
                using (var text = new MemoryStream())
                {
                    // The full text is fetched from file storage under the entry's Id as a string
                    // and decoded as ASCII, which covers the digits and bars.
                    db.FileStorage.Download(id.ToString(), text);
                    stored = Encoding.ASCII.GetString(text.ToArray());
                }
            });

            var big = items.Single(i => i.Title == "big");
            Assert.True(big.IsBigMessage);
            Assert.StartsWith(full.Substring(0, 1024) + "...", big.Details);
            // Characters 1020 to 1029 are "0204|0205|", which cross the cut at 1024, so they can
            // appear only if the details ran past the limit.
            Assert.DoesNotContain(full.Substring(1020, 10), big.Details);
            Assert.Equal(full, stored);
            var edge = items.Single(i => i.Title == "edge");
            Assert.False(edge.IsBigMessage);
            Assert.Equal(full.Substring(0, 1024), edge.Details);
        }

        [Fact]
        public void Repeated_exceptions_are_held_back_and_a_different_one_is_stored()
        {
            var logger = Start();
            var same = Thrown("same");

            // One exception object is published five times and is expected to be stored twice,
            // while three repeats of a user-friendly exception are expected once and a different
            // exception still gets through.
            for (var i = 0; i < 5; i++)
                _events.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Title = "same", Exception = same });
            _events.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Title = "other", Exception = Thrown("other") });
            var friendly = Thrown("friendly");
            for (var i = 0; i < 3; i++)
                _events.GetEvent<InsertUserFriendlyExceptionEvent>().Publish(new LogUserFriendlyExceptionInfo { Title = "friendly", Exception = friendly });
            var items = StopAndRead(logger);

            Assert.Equal(2, items.Count(i => i.Title == "same"));
            Assert.Equal(1, items.Count(i => i.Title == "other"));
            Assert.Equal(1, items.Count(i => i.Title == "friendly"));
        }

        [Fact]
        public void Corrupt_log_database_is_set_aside_under_the_next_free_err_name_and_replaced()
        {
            Directory.CreateDirectory(_logDb.Path);
            var noise = new byte[16 * 1024];
            new Random(3).NextBytes(noise);
            // Sixteen KiB of seeded random bytes make the database file unreadable, and the next
            // line takes the .err0 name.
            File.WriteAllBytes(_logDb.DbFilePath, noise);
            File.WriteAllText(_logDb.DbFilePath + ".err0", "earlier");
            var bootstrap = _container.GetExportedValue<ILoggingBootStrapProvider>();

            bootstrap.Execute();

            // The corrupt file is expected under .err1, the first free suffix, with .err0
            // untouched and a new empty database in its place.
            Assert.Equal(noise, File.ReadAllBytes(_logDb.DbFilePath + ".err1"));
            Assert.Equal("earlier", File.ReadAllText(_logDb.DbFilePath + ".err0"));
            using (var db = _logDb.Open())
                Assert.Equal(0, db.GetCollection<LogItem>().Count());

            // The second run finds the new database readable, so nothing is set aside as .err2.
            bootstrap.Execute();
            Assert.False(File.Exists(_logDb.DbFilePath + ".err2"));
        }

        [Fact]
        public void Log_exports_to_another_file_but_never_onto_the_log_database_itself()
        {
            var logger = Start();
            _events.GetEvent<InsertWarningEvent>().Publish(new LogInformation { Title = "kept" });
            StopAndRead(logger);
            var target = Path.Combine(_dir, "export.linlog");

            // Export is refused for the database path itself, and also when that path differs only
            // in letter case and surrounding spaces. Any other path returns true, even though
            // StopAndRead has already disposed the logger.
            Assert.Throws<InvalidOperationException>(() => logger.ExportToFile(_logDb.DbFilePath));
            Assert.Throws<InvalidOperationException>(() => logger.ExportToFile(" " + _logDb.DbFilePath.ToUpperInvariant() + " "));
            Assert.True(logger.ExportToFile(target));

            using (var db = new LiteDatabase(target))
                Assert.Contains(db.GetCollection<LogItem>().FindAll(), i => i.Title == "kept");
        }
    }
}
