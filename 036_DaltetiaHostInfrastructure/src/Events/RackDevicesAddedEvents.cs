using Prism.Events;
using Daltetia.Branding;

namespace Daltetia.Host.Infrastructure.Events
{
    /*
     * Event triggered when CreateVirtualDeviceInRackCommand is executed.
     */

    public sealed class CreateVirtualDeviceInRackEvent : PubSubEvent<NewRackedVirtualDeviceInfo>
    {

    }

    /*
     * Stores the information we need to create the virtual device with a location in rack.
     */

    public sealed class NewRackedVirtualDeviceInfo
    {
        /// <summary>
        /// Same fields as NewVirtualDeviceInfo, plus the two rack fields below.
        /// </summary>
        public int ModelNo { get; set; }
        public int InterfaceNo { get; set; }
        public string DeviceName { get; set; }
        public string OemModelName { get; set; }
        public DeviceArchitecture Architecture { get; set; }
        public int InputChannelCount { get; set; }
        public int OutputChannelCount { get; set; }
        public bool IsDanteInstalled { get; set; }

        public string OemBrandId { get; set; }
        public string OemBrandName { get; set; }
        /// <summary>
        /// Rack location and position are plain strings, and no format or range is enforced here.
        /// </summary>
        public string RackLocation { get; set; }
        public string RackPosition { get; set; }
    }
}
