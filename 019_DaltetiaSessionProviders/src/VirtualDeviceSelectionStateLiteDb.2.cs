/*
 * One stored virtual device entry: its model, interface, brand, flags and selection history, kept
 * inside the user selection record.
 */
using System;

namespace Daltetia.Session.Providers
{
    [Serializable()]
    public sealed class VirtualDeviceSelectionStateLiteDb
    {
        public int ModelNo { get; set; }

        public bool IsDanteSelected { get; set; }

        public int InterfaceNo { get; set; }

        public int AddOnDbugStartup { get; set; }

        public string BrandId { get; set; }

        /// <summary>
        /// Must not be null and must hold at least one time, since Convert reads its first
        /// timestamp.
        /// </summary>
        public SelectionHistory SelectionHistory { get; set; }
    }
}
