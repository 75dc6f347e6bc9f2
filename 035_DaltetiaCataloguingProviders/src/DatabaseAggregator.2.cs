/*
 * Collects session data from every imported ISessionFileDatabase and later hands stored data back
 * to the ones whose Usage matches. GatherFiles keeps its non-null results in a list. ApplyFiles
 * picks its targets from the imported sources, not from that list.
 */
using Daltetia.Cataloguing;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Cataloguing.Providers;

[Export(typeof(IDatabaseAggregator))]
internal sealed class DatabaseAggregator : IDatabaseAggregator
{
    private readonly IEnumerable<ISessionFileDatabase> _sessionDatabaseFactories;

    private List<SessionDatabaseInformation> _sessionDatabase;

    [ImportingConstructor]
    public DatabaseAggregator([ImportMany] IEnumerable<ISessionFileDatabase> sessionDatabaseFactories)
    {
        _sessionDatabaseFactories = sessionDatabaseFactories;
    }

    public IEnumerable<SessionDatabaseInformation> GatherFiles()
    {
        // Null results from GetDatabase are dropped, so a source with nothing to contribute adds
        // no entry.
        _sessionDatabase = _sessionDatabaseFactories
            .Select(sessionDatabase => sessionDatabase.GetDatabase())
            .Where(database => database != null)
            .ToList();

        return _sessionDatabase;
    }

    public void ApplyFiles(IEnumerable<SessionDatabaseInformation> sessionDatabaseFiles)
    {
        foreach (var sessionDatabase in sessionDatabaseFiles)
        {
            // Matching is by Usage alone. If two sources share a Usage, both receive the same
            // Data. An entry whose Usage matches no source is skipped without error.
            var providers = _sessionDatabaseFactories.Where(i => i.Usage == sessionDatabase.Usage);
            foreach (var provider in providers)
            {
                provider.ApplyDatabase(sessionDatabase.Data);
            }
        }
    }
}
