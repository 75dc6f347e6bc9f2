using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Cataloguing;
using Prism.Events;
using Daltetia.Diagnostics;

namespace Daltetia.Cataloguing.Providers
{
    [Export(typeof(IDatabaseAggregator))]
    sealed class DatabaseAggregator : IDatabaseAggregator
    {
        private readonly IEnumerable<ISessionFileDatabase> _sessionDatabaseFactories;
        private readonly IEventAggregator _eva;
        private List<SessionDatabaseInformation> _sessionDatabase;
        [ImportingConstructor]
        public DatabaseAggregator([ImportMany] IEnumerable<ISessionFileDatabase> sessionDatabaseFactories, IEventAggregator eva)
        {
            _sessionDatabaseFactories = sessionDatabaseFactories;
            _eva = eva;
        }

        /// <summary>
        /// Asks every imported database provider for its data and keeps only the non-null results.
        /// The list is also cached in _sessionDatabase.
        /// </summary>
        public IEnumerable<SessionDatabaseInformation> GatherFiles()
        {
            _sessionDatabase = _sessionDatabaseFactories
                        .Select(sessionDatabase => sessionDatabase.GetDatabase())
                        .Where(database => database != null)
                        .ToList();

            return _sessionDatabase;
        }

        public void ApplyFiles(IEnumerable<SessionDatabaseInformation> sessionDatabaseFiles)
        {
            foreach (var database in sessionDatabaseFiles)
            {
                // A captured entry whose usage name no longer maps to a known
                // SessionDatabaseUsage (e.g. a session file saved by a different
                // build) would replay nothing — Where() below filters by
                // `i.Usage == usage` and matches zero providers. Skip with a
                // visible warning rather than silent data loss.
                if (!database.TryGetUsage(out var usage))
                {
                    _eva.GetEvent<InsertWarningEvent>().Publish(new LogInformation
                    {
                        Title = "Session database entry skipped",
                        Details = $"Entry '{database.Name}' has usage '{database.UsageName}', " +
                                  $"which this build does not define."
                    });
                    continue;
                }

                // Every provider with this usage receives the same data. If no provider has it,
                // the entry is dropped here with no warning, because the usage itself was valid.
                var databases = _sessionDatabaseFactories
                    .Where(i => i.Usage == usage);
                foreach (var db in databases)
                {
                    db.ApplyDatabase(database.Data);
                }
            }
        }
    }
}
