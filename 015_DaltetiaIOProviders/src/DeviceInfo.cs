/*
 * Holds the identity and capabilities of one device. Most setters are internal, so only the rack
 * location and position can be changed from outside the assembly. ToString builds a one-line
 * summary, and Coerce lets the interface number be overridden.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Branding;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    [DebuggerDisplay("{DeviceName} {OemModelName} (Model No: {ModelNo} I/F: {InterfaceNo} Firm: {FirmwareVersion}, Dante:{IsDanteInstalled}")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public sealed class DeviceInfo : IDeviceInfo, ICoerceInterfaceNumber
    {
        public int ModelNo { get; internal set; }

        public int FirmwareVersion { get; internal set; }

        public uint DeviceHandle { get; internal set; }

        public string DeviceName { get; internal set; }

        public string OemModelName { get; internal set; }

        public int InterfaceNo { get; internal set; }

        public int ReportedInterfaceNo { get; internal set; }

        public bool IsDanteInstalled { get; internal set; }

        public DeviceArchitecture Architecture { get; internal set; }

        public int InputChannelCount { get; internal set; }

        public int OutputChannelCount { get; internal set; }

        public string OemBrandName { get; internal set; }

        public string OemBrandId { get; internal set; }

        public string RackLocation { get; set; }

        public string RackPosition { get; set; }

        /// <summary>
        /// Left out of XML serialization, so the authenticated state is neither written out nor
        /// read back.
        /// </summary>
        [XmlIgnore]
        public bool IsAuthenticated { get; internal set; }

        /// <summary>
        /// Example: OemModelName "X1", DeviceName "Amp", handle 5, model 12, firmware 3, interface
        /// 2 and no Dante give "X1/Amp Handle:5  Model:12  Version:3/2". An empty model name is
        /// replaced by a resource string, with no slash added.
        /// </summary>
        public override string ToString()
        {
            var brand = string.IsNullOrEmpty(OemModelName) ? Resources.String6 : OemModelName + "/";
            var d = IsDanteInstalled ? Resources.String7 : string.Empty;
            return string.Format("{0}{1} Handle:{2}  Model:{3}  Version:{4}/{5}{6}",
                                 brand,
                                 DeviceName,
                                 DeviceHandle,
                                 ModelNo,
                                 FirmwareVersion,
                                 InterfaceNo,
                                 d);
        }

        /// <summary>
        /// Only InterfaceNo changes; ReportedInterfaceNo keeps whatever value it held before.
        /// </summary>
        public void Coerce(int interfaceNumber)
        {
            InterfaceNo = interfaceNumber;
        }
    }
}
