using System.Collections.Generic;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Provides session file exporting
    /// </summary>
    public interface ISessionFileExporter
    {
        /// <summary>
        /// Exports session files and tree to the specified file path
        /// </summary>
        /// <param name="exportFilePath">The file path to export the session file to</param>
        /// <param name="sessionTreeItems">The session tree item models</param>
        void Export(string exportFilePath, IEnumerable<SessionTreeItem> sessionTreeItems);
    }
}
