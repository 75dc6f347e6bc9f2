using System;
using System.Collections.ObjectModel;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// A folder of the session tree. A root folder is stored as one document holding its whole
    /// subtree in Items.
    /// </summary>
    public class SessionFolder : SessionTreeItem
    {
        public ObservableCollection<SessionTreeItem> Items { get; set; } = new ObservableCollection<SessionTreeItem>();

        public bool IsRootFolder { get; set; }

        /// <summary>
        /// Guid.Empty for a folder at the root.
        /// </summary>
        public Guid ParentFolderId { get; set; }
    }
}
