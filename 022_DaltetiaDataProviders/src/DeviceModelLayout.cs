/*
 * Holds the result of DeviceModelFactory.Create: the channels, presets, entity lists and identity
 * entities for one model and interface. Setters are internal, so only code in this assembly fills
 * them and outside readers see the layout as read-only.
 */
using Daltetia.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO.Compression;

namespace Daltetia.Data.Providers {
    /// <summary>
    /// The debugger text reads model and interface numbers from InterfaceInfo, which is null until
    /// assigned.
    /// </summary>
    [DebuggerDisplay("Device Model Layout for model: {InterfaceInfo.ModelNumber} i/f: {InterfaceInfo.InterfaceNumber}")]
    internal sealed class DeviceModelLayout : IDeviceModelLayout {
        public IReadOnlyList<IPhysicalInputChannelModel> PhysicalInputChannels {
            get;
            internal set;
        }

        /// <summary>
        /// DSP inputs plus, when a Dante card pads the count, synthetic direct Dante channels.
        /// </summary>
        public IReadOnlyList<IInputChannel> InputChannels {
            get;
            internal set;
        }

        public IReadOnlyList<IOutputDspModel> OutputDsps {
            get;
            internal set;
        }

        public IReadOnlyList<EntityBase> UncategorizedEntities {
            get;
            internal set;
        }

        public IReadOnlyList<EntityBase> AllEntities {
            get;
            internal set;
        }

        public IInterfaceInfo InterfaceInfo {
            get;
            internal set;
        }

        public IReadOnlyList<IDevicePreset> Presets {
            get;
            internal set;
        }

        public DevName DeviceName {
            get;
            internal set;
        }

        /// <summary>
        /// RackLocation and RackPosition stay null when the device has no such entity.
        /// </summary>
        public DeviceIdRackLocation RackLocation {
            get;
            internal set;
        }

        public DeviceIdRackPosition RackPosition {
            get;
            internal set;
        }
    }
}
