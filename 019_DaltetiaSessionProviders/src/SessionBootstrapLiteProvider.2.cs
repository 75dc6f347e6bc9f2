/*
 * Prepares the session database at start-up. Execute first runs an upgrade step from the older
 * database format, publishing a logged error and rolling back if it throws, and then carries on.
 * It then makes sure the data folder exists and opens or creates the database, attaching it to the
 * shared connection. Last, it seeds the device-module, display-unit and group records that the
 * rest of the session code reads, each only when its collection is empty or, for groups, invalid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LiteDB;
using Prism.Events;
using Daltetia.Database;
using Daltetia.Diagnostics;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IBootstrapProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SessionBootstrapLiteProvider : IBootstrapProvider
    {
        readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
        readonly ExportFactory<SessionDatabaseInfo> _locationFactory;
        readonly ExportFactory<DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14> _upgradeStep1;
        readonly IEventAggregator _eventAggregator;

        #region Imports

        /// <summary>
        /// Shared connection; InitDb starts it, and every Init method after that reads its Db.
        /// </summary>
        [Import]
        internal UserCentricConn Connection { get; set; }

        #endregion

        [ImportingConstructor]
        internal SessionBootstrapLiteProvider(
            ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
            ExportFactory<SessionDatabaseInfo> locationFactory,
            ExportFactory<DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14> upgradeStep1,
            IEventAggregator eventAggregator)
        {
            _dbFactory = dbFactory;
            _locationFactory = locationFactory;
            _upgradeStep1 = upgradeStep1;
            _eventAggregator = eventAggregator;
        }

        #region IBootstrapProvider Members

        public void Execute()
        {
            // An upgrade failure does not stop start-up; it is logged and rolled back and the
            // database is still opened below.
            using (var upgrdae1 = _upgradeStep1.CreateExport())
            {
                try
                {
                    upgrdae1.Value.Execute();
                }
                catch (Exception ex)
                {
                    // The null-conditional call lets this run without an event aggregator, in
                    // which case the failure is not reported.
                    _eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                    {
                        Title = "Session Database Upgrade Failed",
                        Details = "Database upgrade step failed during session bootstrap. Rolling back.",
                        Exception = ex
                    });
                    upgrdae1.Value.Rollback();
                }
            }

            using (var location = _locationFactory.CreateExport())
            {
                // Creating the folder first is needed because opening the database creates the
                // file but not its parent folder.
                if (!location.Value.Directory.Exists) location.Value.Directory.Create();
                // Path.Combine with a single element returns that path unchanged.
                InitDb(Path.Combine(new[] { location.Value.File.FullName }));
            }

            // These seeds run only after InitDb, since each reads Connection.Db.
            InitDriveModuleInfo();
            InitCurrentSessionInfo();
            InitGroupInfo();
        }
        #endregion

        /// <summary>
        /// Inserts one empty display-units record when the collection has none, so later reads can
        /// rely on a record being present.
        /// </summary>
        private void InitCurrentSessionInfo()
        {
            var col = Connection.Db.GetCollection<CurrentSessionDisplayUnitsInfoLiteDb>();
            var query = col.FindAll();
            if (query.Count() == 0)
            {
                var item = new CurrentSessionDisplayUnitsInfoLiteDb { };
                col.Insert(item);
            }
        }

        /// <summary>
        /// Inserts one record with an empty Items list when none exists, so readers can append to
        /// it without a null check.
        /// </summary>
        private void InitDriveModuleInfo()
        {
            var col = Connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>();
            var query = col.FindAll();
            if (query.Count() == 0)
            {
                var item = new AllDeviceModuleSessionInfosLiteDb
                {
                    Items = new List<DriveModuleSessionInfoLiteDb>()
                };
                col.Insert(item);
            }
        }

        /// <summary>
        /// Seeds twelve default groups when no group record exists, its list is null or empty, or
        /// every group has Number 0. For example, group 3 gets X 20, Y 150, name "Group 3", the
        /// third default colour, hidden, and MixerPosition -1.
        /// </summary>
        private void InitGroupInfo()
        {
            var col = Connection.Db.GetCollection<AllGroupInfosLiteDb>();
            var query = col.FindAll();
            var item = query.FirstOrDefault();

            // Also 'kick start' the session if the 
            // group numbers are all zeros. This would 
            // indicate a database creation problem. 
            //
            var invalidConfig = 
                item != null && 
                item.Items != null && 
                item.Items.Count > 0 &&
                item.Items.All(i => i.Number == 0);

            // A valid record with at least one non-zero group number is left untouched.
            if ((item == null || item.Items == null || item.Items.Count == 0) || invalidConfig)
            {
                var colors = new DefaultGroupColorsFactory();
                // The default colour list is indexed by g - 1, so it needs at least twelve
                // entries.
                var defaults = colors.Fetch();
                var newItem = new AllGroupInfosLiteDb
                {
                    Items = Enumerable.Range(1, 12).Select(g => new GroupSessionInfoConfigItemLiteDb
                    {
                        Number = g,
                        X = 20,
                        Y = g * 50,
                        Name = string.Format("Group {0}", g),
                        Color = defaults.ElementAt(g - 1).Color,
                        IsVisible = false,
                        MixerPosition = -1
                    }).ToList()
                };

                if (item != null)
                {
                    // The old record is removed first so the collection ends with one record, the
                    // new one.
                    col.DeleteAll();
                }
                col.Insert(newItem);
            }
        }

        /// <summary>
        /// Opens or creates the database file, starts the connection with it, and makes sure an
        /// info record exists. The file's existence is checked before OpenCreate because opening
        /// the file creates it, which would hide whether this is a new database.
        /// </summary>
        internal void InitDb(string filePath)
        {
            var isCreateDbRequest = false;
            var file = new FileInfo(filePath);
            if (!file.Exists)
            {
                isCreateDbRequest = true;
            }

            ILiteDatabase db = null;
            using (var dbFactory = _dbFactory.CreateExport())
            {
                // The database handle is used after the factory export is disposed; it is passed
                // to the connection by Start below.
                db = dbFactory.Value.OpenCreate(file.FullName);
            }

            // The call to Start() assigns the
            // connection's Database property.
            //
            // Start() can throw.
            Connection.Start(file, db);

            var col = Connection.Db.GetCollection<DbInfo>("info", BsonAutoId.ObjectId);
            if (isCreateDbRequest)
            {
                col.Insert(new DbInfo
                {
                    CreatedOn = DateTime.Now,
                    Description = "user session settings",
                    DisplayName = "Session",
                    CreatedBy = Environment.UserName,
                    SerialNo = Guid.NewGuid()
                });
            }

            // The first info record becomes the connection's identity for this session.
            Connection.Info = col.FindAll().FirstOrDefault();

            // An existing file whose info collection is empty gets a new record marked
            // "recovered", with a fresh serial number.
            if (Connection.Info == null)
            {
                var info = new DbInfo
                {
                    CreatedOn = DateTime.Now,
                    Description = "user session settings (recovered)",
                    DisplayName = "Session",
                    CreatedBy = Environment.UserName,
                    SerialNo = Guid.NewGuid()
                };

                col.Insert(info);
                Connection.Info = info;
            }
        }
    }
}
