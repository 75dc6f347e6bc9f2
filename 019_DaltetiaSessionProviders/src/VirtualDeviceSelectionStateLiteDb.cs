/*
 * One virtual device entry in a user's selection document, keyed by model, interface and brand,
 * with its selection history.
 */
using System;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class VirtualDeviceSelectionStateLiteDb
    {
        public int ModelNo { get; set; }
        public bool IsDanteSelected { get; set; }
        public int InterfaceNo { get; set; }
        public int AddOnDbugStartup { get; set; }
        public string BrandId { get; set; }

        /// <summary>
        /// Convert reads the newest time from here, so it must hold at least one timestamp.
        /// </summary>
        public SelectionHistory SelectionHistory { get; set; }
    }
}
