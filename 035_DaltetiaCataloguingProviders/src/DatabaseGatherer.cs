/*
 * Collects session database snapshots from all imported ISessionFileDatabase parts and routes
 * saved snapshots back to them. GatherFiles calls GetDatabase on each part, while ApplyFiles
 * matches each snapshot to a part by Usage.
 */
namespace Daltetia.Cataloguing.Providers
{
    using Daltetia.Cataloguing;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(IDatabaseGatherer))]
    internal class DatabaseGatherer : IDatabaseGatherer
    {
        [ImportMany]
        private IEnumerable<ISessionFileDatabase> _sessionDatabaseFactories;
        private List<SessionDatabaseInformation> _sessionDatabase;
        public IEnumerable<SessionDatabaseInformation> GatherFiles()
        {
            _sessionDatabase = _sessionDatabaseFactories.Select(sessionDatabase => sessionDatabase.GetDatabase()).ToList();
            return _sessionDatabase;
        }

        public void ApplyFiles(IEnumerable<SessionDatabaseInformation> sessionSessionDatabaseFiles)
        {
            foreach (SessionDatabaseInformation sessionDatabase in sessionSessionDatabaseFiles)
            {
                // SingleOrDefault throws if two parts share a Usage, and a snapshot with no
                // matching part is skipped by the null-conditional.
                _sessionDatabaseFactories.SingleOrDefault(i => i.Usage == sessionDatabase.Usage)?.ApplyDatabase(sessionDatabase.Data);
            }
        }
    }
}
