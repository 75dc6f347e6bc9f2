/*
 * Mutable data holder with no behaviour, grouping model and interface numbers, names,
 * architecture, channel counts, a Dante flag and OEM brand details.
 */
using Daltetia.Branding;

namespace Daltetia.Host.Infrastructure.Events
{
    /*
     * Stores the information we need to create the virtual device.
     */

    public sealed class NewVirtualDeviceInfo
    {
        public int ModelNo { get; set; }
        public int InterfaceNo { get; set; }
        public string DeviceName { get; set; }
        public string OemModelName { get; set; }
        public DeviceArchitecture Architecture { get; set; }
        /// <summary>
        /// Channel counts are plain ints with no range checks in this type.
        /// </summary>
        public int InputChannelCount { get; set; }
        public int OutputChannelCount { get; set; }
        public bool IsDanteInstalled { get; set; }

        public string OemBrandId { get; set; }
        public string OemBrandName { get; set; }
    }
}
