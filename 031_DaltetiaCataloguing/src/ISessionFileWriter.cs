/*
 * Declares session persistence: four Save overloads create sessions from database files, devices
 * and a name, while other members cover overwrite, folders, deletes, updates and root membership.
 */
using System.Collections.Generic;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Provides session file create, update, and delete (CRUD) file system interactions
    /// </summary>
    public interface ISessionFileWriter
    {
        /// <summary>
        /// Shortest form; omits parent folder, screenshots and rack name map.
        /// </summary>
        void Save(
            IEnumerable<SessionDatabaseInformation> files,
            IEnumerable<SessionDevice> sessionDevices,
            string sessionName);

        /// <summary>
        /// Adds screenshots as raw byte arrays and a string-keyed rack name map.
        /// </summary>
        void Save(
            IEnumerable<SessionDatabaseInformation> files,
            IEnumerable<SessionDevice> sessionDevices,
            string sessionName,
            IEnumerable<byte[]> screenshots,
            IReadOnlyDictionary<string, string> rackNameMap);

        /// <summary>
        /// Same as the shortest form but with a parent SessionFolder.
        /// </summary>
        void Save(
            IEnumerable<SessionDatabaseInformation> files,
            IEnumerable<SessionDevice> sessionDevices,
            string sessionName,
            SessionFolder parentFolder);

        /// <summary>
        /// Fullest form, combining the parent folder with screenshots and the rack name map.
        /// </summary>
        void Save(
            IEnumerable<SessionDatabaseInformation> files,
            IEnumerable<SessionDevice> sessionDevices,
            string sessionName,
            SessionFolder parentFolder,
            IEnumerable<byte[]> screenshots,
            IReadOnlyDictionary<string, string> rackNameMap);

        /// <summary>
        /// Replaces an existing session, preserving its identity and overwriting
        /// the session file and catalogue item only.
        /// </summary>
        void Overwrite(
            SessionModel existingSession,
            IEnumerable<SessionDatabaseInformation> files,
            IEnumerable<SessionDevice> sessionDevices,
            IEnumerable<byte[]> screenshots,
            IReadOnlyDictionary<string, string> rackNameMap);

        /// <summary>
        /// Saves a folder alone, apart from the session-creating overloads.
        /// </summary>
        void Save(SessionFolder folder);

        void Delete(SessionModel session);

        void Delete(SessionFolder folder);

        void Update(SessionTreeItem item);

        void SaveToRoot(SessionModel session);

        /// <summary>
        /// Takes only the session's Guid, whereas SaveToRoot takes the whole model.
        /// </summary>
        void RemoveFromRoot(System.Guid sessionId);
    }
}
