/*
 * Prepares the per-user session database at startup. Execute runs the upgrade step, publishes an
 * exception event and rolls back if that step throws, and does not rethrow. It then makes sure the
 * storage folder exists, opens or creates the database file and binds it to the shared
 * UserCentricConn. Last, it seeds the drive module, display unit and group collections. The
 * seeding steps read Connection.Db, so they only work after InitDb has called Connection.Start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LiteDB;
using Daltetia.Database;
using Daltetia.Diagnostics;
using Prism.Events;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IBootstrapProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed internal class SessionBootstrapLiteProvider:IBootstrapProvider
    {
        readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
        readonly ExportFactory<SessionDatabaseInfo> _locationFactory;
        readonly ExportFactory<DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14> _upgradeStep1;
        readonly IEventAggregator _eventAggregator;
        

        [ImportingConstructor]
        internal SessionBootstrapLiteProvider(ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
                                              ExportFactory<SessionDatabaseInfo> locationFactory,
                                              ExportFactory<DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14> upgradeStep1,
                                              IEventAggregator eventAggregator)
        {
            _dbFactory = dbFactory;
            _locationFactory = locationFactory;
            _upgradeStep1 = upgradeStep1;
            _eventAggregator = eventAggregator;
           
        }

        public void Execute()
        {
            // The upgrade export is released when this block ends. The event aggregator may be
            // null, so publishing is skipped in that case.
            using (var lifeTime = _upgradeStep1.CreateExport())
            {
                try
                {
                    lifeTime.Value.Execute();
                }
                catch (Exception exc)
                {
                    _eventAggregator?.GetEvent<InsertExceptionEvent>()
                        .Publish(new LogExceptionInfo
                        {
                            Title = $"Session Database Upgrade Failed",
                            Details = $"Database upgrade step failed during session bootstrap. Rolling back.",
                            Exception = exc
                        });

                    lifeTime.Value.Rollback();
                }
            }

            using (var dbInfoLifetime = _locationFactory.CreateExport())
            {
                // Creates the storage folder on first run, so the database file can be created
                // inside it.
                if (!dbInfoLifetime.Value.Directory.Exists)
                    dbInfoLifetime.Value.Directory.Create();
                
                // Path.Combine with a single element returns that path unchanged, so InitDb
                // receives the full file name.
                InitDb(Path.Combine(new[] {dbInfoLifetime.Value.File.FullName}));
            }
            // These steps must follow InitDb because they use the opened Connection.Db.
            InitDriveModuleInfo();
            InitCurrentSessionInfo();
            InitGroupInfo();
        }

        /// <summary>
        /// Makes sure the display units collection holds at least one document by inserting a
        /// default when it is empty. Existing documents are left untouched.
        /// </summary>
        void InitCurrentSessionInfo()
        {
            var drvInfoCol = Connection.Db.GetCollection<CurrentSessionDisplayUnitsInfoLiteDb>();

            var defaultInfo = drvInfoCol.FindAll();
            if (defaultInfo.Count() == 0)
            {
                var initInfo = new CurrentSessionDisplayUnitsInfoLiteDb();
                drvInfoCol.Insert(initInfo);
            }
            else
            {
                
            }
        }

        /// <summary>
        /// Makes sure the drive module collection holds a document, inserting one with an empty
        /// Items list when there is none.
        /// </summary>
        void InitDriveModuleInfo()
        {
            var drvInfoCol = Connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>();

            var driveModulesInfo = drvInfoCol.FindAll();
            if (driveModulesInfo.Count() == 0)
            {
                var initInfo = new AllDeviceModuleSessionInfosLiteDb { Items = new List<DriveModuleSessionInfoLiteDb>() };
                drvInfoCol.Insert(initInfo);
            }
            else
            {
                
            }
        }

        /// <summary>
        /// Replaces group configuration with twelve default groups in four cases: no stored
        /// document, null Items, empty Items, or Number 0 on every item.
        /// </summary>
        void InitGroupInfo()
        {
            var col = Connection.Db.GetCollection<AllGroupInfosLiteDb>();

            var currentGroupInfos = col.FindAll().FirstOrDefault();

            var defaults = currentGroupInfos == null || currentGroupInfos.Items == null || currentGroupInfos.Items.Count == 0 ||
                           currentGroupInfos.Items.All(i => i.Number == 0);

            // The bracketed checks are already part of defaults, so this condition is true exactly
            // when defaults is.
            if ((currentGroupInfos == null || currentGroupInfos.Items == null || currentGroupInfos.Items.Count == 0) || defaults)
            {
                var factory = new DefaultGroupColorsFactory();

                var defaultGroupColors = factory.Fetch();
               

                // Group g gets Number g, X 20, Y g*50, the name Group g and the default colour at
                // index g-1. For g = 3 that gives Y 150 and the third colour. The colour factory
                // must return at least 12 entries, or ElementAt throws.
                var groupInfosToInsert = new AllGroupInfosLiteDb
                {
                    Items = Enumerable.Range(1, 12)
                        .Select(g =>
                            new GroupSessionInfoConfigItemLiteDb
                            {
                                Number = g,
                                X = 20.0,
                                Y = g * 50,
                                Name = $"Group {g}",
                                Color = defaultGroupColors.ElementAt(g - 1).Color,
                                IsVisible = false,
                                MixerPosition = -1
                            }).ToList()
                };
                // The old document is deleted first, so only the new default document remains in
                // the collection.
                if (currentGroupInfos != null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    col.DeleteAll();
                }

                col.Insert(groupInfosToInsert);
               

            }
        }

        /// <summary>
        /// Opens the database file, creating it if needed, and hands it to Connection. It makes
        /// sure Connection.Info always ends up holding an info record.
        /// </summary>
        internal void InitDb(string filePath)
        {
            var info = new FileInfo(filePath);

            // Read before the database is opened, so it records whether the file existed
            // beforehand. Only a new file gets its info record inserted here.
            var shouldInsertDbInfo = !info.Exists;

            ILiteDatabase db;

            // Only the opened database is kept; the provider export is released right after
            // OpenCreate returns.
            using (var dbProvlifetTime =_dbFactory.CreateExport())
            {
                 db = dbProvlifetTime.Value.OpenCreate(info.FullName);
            }

            Connection.Start(info, db);

            var serialNos =
                Connection.Db.GetCollection<DbInfo>("info",BsonAutoId.ObjectId);

            if (shouldInsertDbInfo)
            {
                serialNos.Insert(new DbInfo
                {
                    CreatedOn = DateTime.Now,
                    Description = "user session settings",
                    DisplayName =
                        "Session",
                    CreatedBy = Environment.UserName,
                    SerialNo = Guid.NewGuid()
                });
            }

           // Takes the first info record. The branch below handles an existing file with no such
           // record by inserting a recovered one and using it.
           Connection.Info = serialNos.FindAll().FirstOrDefault();

            if (Connection.Info == null)
            {
                var infoRecovered = new DbInfo
                {
                    CreatedOn = DateTime.Now,
                    Description = "user session settings (recovered)",
                    DisplayName =
                        "Session",
                    CreatedBy = Environment.UserName,
                    SerialNo = Guid.NewGuid()
                };
                serialNos.Insert(infoRecovered);
                Connection.Info =infoRecovered;
            }
           
        }

        /// <summary>
        /// The shared connection that InitDb starts and the seeding methods then read.
        /// </summary>
        [Import]
        internal UserCentricConn Connection { get; set; }
    }
}
