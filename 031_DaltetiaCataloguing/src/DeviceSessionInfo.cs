/*
 * Carries a device's identity, firmware, channel counts, brand and rack place through the data
 * contract serializer as part of DeviceSessionState. Each property is a DataMember with no
 * explicit name. Renaming one therefore changes the element name it is written under, and values
 * stored under the old name are no longer read into it.
 */
using System.Runtime.Serialization;
using Daltetia.Branding;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// The device information stored with a captured device state.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Cataloguing")]
    public class DeviceSessionInfo
    {
        [DataMember] public DeviceArchitecture Architecture { get; set; }
        [DataMember] public uint DeviceHandle { get; set; }
        [DataMember] public string DeviceName { get; set; }
        [DataMember] public int FirmwareVersion { get; set; }
        [DataMember] public int InputChannelCount { get; set; }
        [DataMember] public int OutputChannelCount { get; set; }
        [DataMember] public int InterfaceNo { get; set; }
        [DataMember] public int ModelNo { get; set; }
        [DataMember] public bool IsDanteInstalled { get; set; }
        [DataMember] public string OemBrandId { get; set; }
        [DataMember] public string OemBrandName { get; set; }
        [DataMember] public string OemModelName { get; set; }
        [DataMember] public string RackLocation { get; set; }
        [DataMember] public string RackPosition { get; set; }
    }
}
