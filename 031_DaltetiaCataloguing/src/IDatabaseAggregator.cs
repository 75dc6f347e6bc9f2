/*
 * Gathers session database information into a collection and applies such a collection back.
 */
using System.Collections.Generic;

namespace Daltetia.Cataloguing
{
    public interface IDatabaseAggregator
    {
        IEnumerable<SessionDatabaseInformation> GatherFiles();
        void ApplyFiles(IEnumerable<SessionDatabaseInformation> sessionDatabaseFiles);
    }
}
