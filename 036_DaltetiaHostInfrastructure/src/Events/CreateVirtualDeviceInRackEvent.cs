using System;
using Prism.Events;
using Daltetia.Branding;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Pubsub event that indicates a virtual rack device should be created
    /// </summary>
    public sealed class CreateVirtualDeviceInRackEvent : PubSubEvent<NewRackedVirtualDeviceInfo> { }

    /// <summary>
    /// Information to create a rackable virtual device
    /// </summary>
    public sealed class NewRackedVirtualDeviceInfo
    {
        /// <summary>
        /// Gets or sets the model device number.
        /// </summary>
        public int ModelNo { get; set; }

        /// <summary>
        /// Gets or sets the interface no for presets and behaviors.
        /// </summary>
        public int InterfaceNo { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the name of the model.
        /// </summary>
        public string OemModelName { get; set; }

        /// <summary>
        /// Gets or sets the architecture of this device.
        /// </summary>
        public DeviceArchitecture Architecture { get; set; }

        /// <summary>
        /// Gets the input channel count.
        /// </summary>
        public int InputChannelCount { get; set; }

        /// <summary>
        /// Gets the output channel count.
        /// </summary>
        public int OutputChannelCount { get; set; }

        /// <summary>
        /// Gets whether this device has dante installed (at all only internal capability)
        /// </summary>
        public bool IsDanteInstalled { get; set; }

        /// <summary>
        /// Gets or sets the oem brand identifier.
        /// </summary>
        public string OemBrandId { get; set; }

        /// <summary>
        /// Gets or sets the name of the OEM brand.
        /// </summary>
        public string OemBrandName { get; set; }

        /// <summary>
        /// Gets or sets the rack location.
        /// </summary>
        public String RackLocation { get; set; }

        /// <summary>
        /// Gets or sets the rack position.
        /// </summary>
        public String RackPosition { get; set; }
    }
}
