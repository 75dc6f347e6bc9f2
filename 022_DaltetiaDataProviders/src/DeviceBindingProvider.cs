/*
 * Assigns one device object to every element of a device model layout, so that its entities,
 * channels, output DSPs, physical inputs and presets all refer to that device.
 */
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Data.Providers
{
    [Export(typeof(IDeviceModelLayoutBindingProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceBindingProvider : IDeviceModelLayoutBindingProvider
    {
        public void BindDevice(object device, IDeviceModelLayout layout)
        {
            var copy = layout as DeviceModelLayout;
            copy.AllEntities.ToList().ForEach(i => i.Device = device);
            // OfType keeps only the listed concrete types; items of other types in these
            // collections are skipped and keep their previous Device.
            copy.InputChannels.OfType<InputDspModel>().ToList().ForEach(i => i.Device = device);
            copy.InputChannels.OfType<DirectDanteInputChannelModel>().ToList().ForEach(i => i.Device = device);
            copy.OutputDsps.OfType<OutputDspModel>().ToList().ForEach(i => i.Device = device);
            copy.PhysicalInputChannels.OfType<PhysicalInputChannelModel>().ToList().ForEach(i => i.Device = device);
            copy.Presets.OfType<DevicePreset>().ToList().ForEach(i => i.Device = device);
        }
    }
}
