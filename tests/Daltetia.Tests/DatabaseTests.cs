/*
 * Tests the encrypted database providers on real files in a temporary directory. Each test
 * instance builds a thread-safe MEF container from the database and diagnostics assemblies and
 * adds an event aggregator export. Helpers make three kinds of file: a plain LiteDB file written
 * directly, an encrypted one made through the provider, and seeded random bytes. Tests then check
 * opening, creating, auditing, upgrading, lock cleanup and the update-step log against those
 * files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Daltetia.Database;
using Daltetia.Database.Providers;
using Daltetia.Diagnostics.Providers;
using LiteDB;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J24/J27/J32 encrypted databases: Daltetia.Database.Providers opens, audits and upgrades library,
    /// session and catalogue files, composed by MEF beside the diagnostics providers as the Host does.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-db-" + Guid.NewGuid().ToString("N"));
        readonly CompositionContainer _container;

        public DatabaseTests()
        {
            Directory.CreateDirectory(_dir);
            // The `true` argument makes the container thread-safe.
            _container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(ISecureLiteDatabaseProvider).Assembly),
                new AssemblyCatalog(typeof(LogDbFactory).Assembly)), true);
            // The aggregator is registered as an export before any part is requested from the
            // container.
            _container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
        }

        public void Dispose()
        {
            // The container and the parts it created are disposed first, then the directory those
            // parts worked in is removed.
            _container.Dispose();
            Directory.Delete(_dir, true);
        }

        string File_(string name) => Path.Combine(_dir, name);

        T Get<T>() => _container.GetExportedValue<T>();

        string PlainDatabase(string name)
        {
            var path = File_(name);
            // A direct connection with no password writes an unencrypted LiteDB file.
            using (var db = new LiteDatabase(new ConnectionString { Filename = path, Connection = ConnectionType.Direct }))
                db.GetCollection("presets").Insert(new BsonDocument { ["name"] = "plain" });
            return path;
        }

        string EncryptedDatabase(string name)
        {
            var path = File_(name);
            using (var db = Get<ISecureLiteDatabaseProvider>().Create(path))
                db.GetCollection("presets").Insert(new BsonDocument { ["name"] = "bass" });
            return path;
        }

        /// <summary>Not a database: 16 KB of seeded noise behind the "encrypted" flag byte.</summary>
        string Garbage(string name)
        {
            var bytes = new byte[16 * 1024];
            // The fixed seed 7 makes the noise the same on every run.
            new Random(7).NextBytes(bytes);
            bytes[0] = 1;
            var path = File_(name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void Created_database_is_encrypted_reopens_with_its_content_and_is_never_created_over()
        {
            var provider = Get<ISecureLiteDatabaseProvider>();
            var path = EncryptedDatabase("library.lpr");

            using (var db = provider.Open(path))
                Assert.Equal("bass", db.GetCollection("presets").FindAll().Single()["name"].AsString);

            // Opening the file as plain LiteDB without a password fails with `LiteException`,
            // which shows the content really is encrypted.
            Assert.Throws<LiteException>(() => new LiteDatabase(new ConnectionString { Filename = path, Connection = ConnectionType.Direct }).Dispose());
            var bytes = File.ReadAllBytes(path);
            // `Create` over an existing file throws `ArgumentException`, and the unchanged bytes
            // show nothing was written first.
            Assert.Throws<ArgumentException>(() => provider.Create(path));
            Assert.Equal(bytes, File.ReadAllBytes(path));
        }

        [Fact]
        public void Open_refuses_a_missing_an_empty_and_an_unencrypted_file_naming_the_file()
        {
            var provider = Get<ISecureLiteDatabaseProvider>();
            var empty = File_("empty.db");
            File.WriteAllBytes(empty, new byte[0]);
            var plain = PlainDatabase("plain.db");

            Assert.Throws<FileNotFoundException>(() => provider.Open(File_("missing.db")));

            // An empty file gives `RepositoryNotSupportedException`, carrying the path and a
            // length of 0. A plain file gives this library's own `FormatException` with the file
            // name, written fully qualified to avoid the clash with `System.FormatException`.
            var notSupported = Assert.Throws<RepositoryNotSupportedException>(() => provider.Open(empty));
            Assert.Equal(empty, notSupported.FilePath);
            Assert.Equal(0L, notSupported.Data["file.Length"]);

            var format = Assert.Throws<Daltetia.Database.FormatException>(() => provider.Open(plain));
            Assert.Equal("plain.db", format.Data["file.Name"]);
            // The plain file still reads normally afterwards, so a refused `Open` does not alter
            // it.
            using (var db = new LiteDatabase(new ConnectionString { Filename = plain, Connection = ConnectionType.Direct }))
                Assert.Equal("plain", db.GetCollection("presets").FindAll().Single()["name"].AsString);
        }

        [Fact]
        public void OpenCreate_replaces_an_empty_file_with_a_new_encrypted_database_and_opens_an_existing_one()
        {
            var provider = Get<ISecureLiteDatabaseProvider>();
            var empty = File_("session.db");
            File.WriteAllBytes(empty, new byte[0]);
            var existing = EncryptedDatabase("cataloguing.db");

            // `OpenCreate` turns a zero-length file into a new encrypted database that a later
            // `Open` accepts.
            using (var db = provider.OpenCreate(empty))
                db.GetCollection("session").Insert(new BsonDocument { ["rack"] = 1 });
            using (var db = provider.Open(empty))
                Assert.Equal(1, db.GetCollection("session").Count());

            using (var db = provider.OpenCreate(existing))
                Assert.Equal("bass", db.GetCollection("presets").FindAll().Single()["name"].AsString);
            // `OpenCreate` also refuses a plain database instead of replacing it.
            Assert.Throws<Daltetia.Database.FormatException>(() => provider.OpenCreate(PlainDatabase("plain.db")));
        }

        [Fact]
        public void Audit_tells_encrypted_unencrypted_empty_foreign_and_missing_files_apart()
        {
            var audit = Get<ISecureLiteDatabaseConnectionAuditProvider>();
            var empty = File_("empty.lpr");
            File.WriteAllBytes(empty, new byte[0]);

            // Five kinds of input give four results. Empty files and foreign files both read as
            // `NotSupported`.
            Assert.Equal(ConnectionAuditResult.Supported, audit.Evaluate(EncryptedDatabase("user.lpr")));
            Assert.Equal(ConnectionAuditResult.ExpectingEncryption, audit.Evaluate(PlainDatabase("beta.lpr")));
            Assert.Equal(ConnectionAuditResult.NotSupported, audit.Evaluate(empty));
            Assert.Equal(ConnectionAuditResult.NotSupported, audit.Evaluate(Garbage("foreign.lpr")));
            Assert.Equal(ConnectionAuditResult.FileNotFound, audit.Evaluate(File_("missing.lpr")));
        }

        [Fact]
        public void Upgrade_leaves_an_encrypted_file_as_already_upgraded_and_a_foreign_file_untouched_as_wrong_format()
        {
            var encrypted = EncryptedDatabase("current.lpr");
            var foreign = Garbage("foreign.lpr");
            var encryptedBytes = File.ReadAllBytes(encrypted);
            var foreignBytes = File.ReadAllBytes(foreign);
            var steps = new List<UpgradeStep>();

            // The progress callback records each step. For a file that is already encrypted, the
            // upgrade stops after copying to a working file and checking.
            var current = Get<IUpgradeDatabaseFormatProvider>().Upgrade(encrypted, s => steps.Add(s.Step));
            Assert.Equal(UpgradeDatabaseResults.AlreadyUpgraded, current.Result);
            Assert.Equal(new List<UpgradeStep> { UpgradeStep.CopyToWorkingTempFile, UpgradeStep.CheckForUpgradeRequirement }, steps);

            // A null progress callback is accepted.
            var wrong = Get<IUpgradeDatabaseFormatProvider>().Upgrade(foreign, null);
            Assert.Equal(UpgradeDatabaseResults.WrongFormat, wrong.Result);
            Assert.Null(wrong.BackupFilePath);

            Assert.Equal(encryptedBytes, File.ReadAllBytes(encrypted));
            Assert.Equal(foreignBytes, File.ReadAllBytes(foreign));
            // Neither call leaves a backup file in the directory, and both source files keep their
            // exact bytes.
            Assert.Empty(Directory.GetFiles(_dir, "*se8backup*"));
            Assert.Throws<FileNotFoundException>(() => Get<IUpgradeDatabaseFormatProvider>().Upgrade(File_("missing.lpr"), null));
        }

        [Fact]
        public void Upgrade_of_a_plain_database_leaves_the_source_free_whether_it_succeeds_or_throws()
        {
            var plain = PlainDatabase("old.lpr");

            // Only the file's state afterwards matters here, so any exception from the upgrade is
            // swallowed.
            try { Get<IUpgradeDatabaseFormatProvider>().Upgrade(plain, null); }
            catch (Exception) { } // under Mono the rebuild fails (see README)

            // Opening with `FileShare.None` throws if any handle to the source is still open.
            using (File.Open(plain, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void Lock_cleanup_keeps_an_old_rollback_journal_beside_the_database()
        {
            var db = EncryptedDatabase("session.db");
            var journal = db + "-journal";
            File.WriteAllBytes(journal, new byte[] { 1, 2, 3 });
            // The journal is backdated five minutes. Cleanup reports success and still keeps the
            // journal file.
            File.SetLastWriteTime(journal, DateTime.Now.AddMinutes(-5));

            Assert.True(Get<IDatabaseLockRecoveryService>().CleanupLocksForDatabase(db));

            Assert.True(File.Exists(journal));
        }

        [Fact]
        public void Applied_update_step_is_logged_once_and_logging_it_again_is_refused()
        {
            var record = Get<IInsertStepAppliedRecordProvider>();
            // Each step is identified by a number and a target repository, and its description is
            // stored in the log.
            var step1 = new ExportDatabaseUpdateStepAttribute(1, TargetRepository.DriveDb, "Beta dbs to LiteDb 5.0.14");
            var step2 = new ExportDatabaseUpdateStepAttribute(2, TargetRepository.DriveDb, "second");

            using (var db = Get<ISecureLiteDatabaseProvider>().Create(File_("drive.db")))
            {
                record.Execute(db, step1);
                // Logging step 1 a second time is refused even though the description differs.
                Assert.Throws<InvalidOperationException>(() => record.Execute(db, new ExportDatabaseUpdateStepAttribute(1, TargetRepository.DriveDb, "again")));
                record.Execute(db, step2);

                // The entries are read from the `Logs` collection and sorted by step before
                // comparing, so storage order does not affect the check.
                var log = db.GetCollection<LiteDbUpdateLogItem>("Logs").FindAll().OrderBy(i => i.Step).ToList();
                Assert.Equal(new[] { 1, 2 }, log.Select(i => i.Step));
                Assert.Equal("Beta dbs to LiteDb 5.0.14", log[0].Description);
                Assert.All(log, i => Assert.Equal(AdaptationAction.Apply, i.Adaptation));
            }
        }
    }
}
