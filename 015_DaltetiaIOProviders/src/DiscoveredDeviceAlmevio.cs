/*
 * Wraps a DeviceInfo as a discovered-device record: the read-only device properties all read
 * through to DeviceInfo on every access. Connection details, local address, port, rack placement
 * and last-seen time are held in this object alongside it. DeviceInfo has to be assigned before
 * any of the forwarding properties are read, or they throw NullReferenceException.
 */
using Almevio.NET;
using Daltetia.Branding;
using System;
using System.Net;

namespace Daltetia.IO.Providers
{
    internal class DiscoveredDeviceAlmevio : IDeviceDiscoveredInfo
    {
        #region Implementation of IDeviceInfo

        
        public short InterfaceVersion { get; set; }

        /// <summary>
        /// Backing source for every forwarding property below; replacing it changes what all of
        /// them return from then on.
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }

        public IDeviceConnectionDetails ConnectionDetails { get; set; }
     
        #endregion Implementation of IDeviceInfo

        #region Architecture

        /// <summary>
        /// Computed on each read rather than copied, so the value tracks whatever DeviceInfo
        /// currently holds.
        /// </summary>
        public DeviceArchitecture Architecture => DeviceInfo.Architecture;

        #endregion Architecture

        #region DeviceHandle

        public uint DeviceHandle => DeviceInfo.DeviceHandle;

        #endregion DeviceHandle

        #region DeviceName

        public string DeviceName => DeviceInfo.DeviceName;

        #endregion DeviceName

        #region FirmwareVersion

        public int FirmwareVersion => DeviceInfo.FirmwareVersion;

        #endregion FirmwareVersion

        #region InputChannelCount

        public int InputChannelCount => DeviceInfo.InputChannelCount;

        #endregion InputChannelCount

        #region InterfaceNo

        public int InterfaceNo => DeviceInfo.InterfaceNo;

        #endregion InterfaceNo

        #region ReportedInterfaceNo

        public int ReportedInterfaceNo => DeviceInfo.ReportedInterfaceNo;

        #endregion ReportedInterfaceNo

        #region IsAuthenticated

        public bool IsAuthenticated => DeviceInfo.IsAuthenticated;

        #endregion IsAuthenticated

        #region IsDanteInstalled

        public bool IsDanteInstalled => DeviceInfo.IsDanteInstalled;

        #endregion IsDanteInstalled

        #region ModelNo

        public int ModelNo => DeviceInfo.ModelNo;

        #endregion ModelNo

        #region OemBrandId

        public string OemBrandId => DeviceInfo.OemBrandId;

        #endregion OemBrandId

        #region OemBrandName

        public string OemBrandName => DeviceInfo.OemBrandName;

        #endregion OemBrandName

        #region OemModelName

        public string OemModelName => DeviceInfo.OemModelName;

        #endregion OemModelName

        #region OutputChannelCount

        public int OutputChannelCount => DeviceInfo.OutputChannelCount;

        /// <summary>
        /// The address, Port and LastSeen can be set only from inside this assembly, while
        /// RackLocation and RackPosition can be set by any caller.
        /// </summary>
        public IPAddress LocalIpAddress { get; internal set; }
        public int Port { get; internal set; }

        public string RackLocation { get; set; }
        public string RackPosition { get; set; }
        /// <summary>
        /// Null when no last-seen time has been recorded.
        /// </summary>
        public DateTime? LastSeen { get; internal set; }

        #endregion OutputChannelCount
    }
}
