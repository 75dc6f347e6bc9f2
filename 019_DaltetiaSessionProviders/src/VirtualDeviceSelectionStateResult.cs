/*
 * Read-only view of one saved virtual device selection returned by Fetch; Convert fills it, and
 * the internal setters keep outside code from changing it.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Session.Providers
{
    [DebuggerDisplay("Model {ModelNo}, i/f: {InterfaceNo}, Dante: {IsDanteSelected}, Last selected: {LastSelectedOn}    Dev: Add instances @ start up{AddOnDbugStartup}")]
    internal sealed class VirtualDeviceSelectionStateResult : IVirtualDeviceConfigurationState
    {
        #region IVirtualDeviceConfigurationState

        public int ModelNo { get; internal set; }

        public int InterfaceNo { get; internal set; }

        public bool IsDanteSelected { get; internal set; }

        public int AddOnDbugStartup { get; internal set; }

        /// <summary>
        /// The newest selection time, taken from the first entry in the stored history.
        /// </summary>
        public DateTime LastSelectedOn { get; internal set; }

        public string BrandId { get; internal set; }

        #endregion
    }

}
