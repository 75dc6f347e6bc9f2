using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    /// <summary>
    /// Single document holding every remembered device. The providers use only the first one found.
    /// </summary>
    [Serializable]
    public sealed class UserVirtualDeviceSelectionStateLiteDb
    {
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        public LiteDB.ObjectId Id { get; set; }
        public List<VirtualDeviceSelectionStateLiteDb> Items { get; set; }
    }
}
