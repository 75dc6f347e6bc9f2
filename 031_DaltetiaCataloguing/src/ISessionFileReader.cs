using System.Collections.Generic;
using System;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Provides session file create, read, update and delete (CRUD) file system interactions
    /// </summary>
    public interface ISessionFileReader
    {
        /// <summary>
        /// Gets the session tree file system values as a collection
        /// </summary>
        /// <returns>The collection of sessions tree values persisted to the file system</returns>
        IEnumerable<SessionTreeItem> GetTree();

        /// <summary>
        /// Loads and assembles a complete session including all embedded children
        /// </summary>
        SessionReadModel Load(Guid sessionId);
    }
}
