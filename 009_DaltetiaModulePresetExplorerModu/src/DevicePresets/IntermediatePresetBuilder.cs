namespace Daltetia.ModulePreset.Explorer.Module.DevicePresets
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Daltetia.Data;
    using Daltetia.Host.Infrastructure;
    using Daltetia.IO;
    using Daltetia.ModulePreset.Explorer.Module.Policies;

    /// <summary>
    /// Interface for the intermediate preset builder.
    /// </summary>
    public interface IPresetBuilder
    {
        /// <summary>
        /// Builds the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="presetDragDropData">The preset drag drop data.</param>
        /// <returns>preset.</returns>
        byte[] Build(IDevice device, PresetDragDropDataObject presetDragDropData);
    }

    /// <summary>
    /// Represents a builder for building intermediate presets
    /// Intermediate presets are mini layouts that can conform to
    /// the typical DSP and port model layouts.
    /// </summary>
    [Export(typeof(IPresetBuilder))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class PresetBuilder : IPresetBuilder
    {
        /// <summary>
        /// The _preset policy
        /// </summary>
        private IDriveModulePresetPolicy _presetPolicy;
        
        /// <summary>
        /// The _preset policies
        /// </summary>
        [ImportMany]
        private IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> _presetPolicies;

        /// <summary>
        /// The preset factory.
        /// </summary>
        [Import]
        private ExportFactory<IDevicePresetFactory> _devicePresetFactory;

        /// <summary>
        /// The layout.
        /// </summary>
        [Import]
        private ExportFactory<IDeviceModelFactory> _deviceModelFactory;

        /// <summary>
        /// The _device preset metadata provider
        /// </summary>
        [Import]
        private ExportFactory<IDevicePresetParseMetadataProvider> _devicePresetMetadataProvider;
        
        /// <summary>
        /// Builds the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="presetDragDropData">The preset drag drop data.</param>
        /// <returns>preset.</returns>
        public byte[] Build(IDevice device, PresetDragDropDataObject presetDragDropData)
        {
            var info = device.DeviceInfo;
            var derivedDevice = new MockDevice();

            IDeviceModelLayout layout;
            using (var deviceModelFactory = _deviceModelFactory.CreateExport())
            {
                layout = deviceModelFactory.Value.Create(info.ModelNo, info.InterfaceNo, info.IsDanteInstalled);
            }

            var preset = presetDragDropData.Preset;

            derivedDevice.Layout = layout;

            // A fresh module is built on the first input of the target layout and then emptied, so
            // only the outputs added below remain.
            var driveModule = new DriveModule(derivedDevice, derivedDevice.Layout.InputChannels[0]);
            driveModule.Outputs.ToList().ForEach(driveModule.Remove);
            // The lowest-numbered output DSPs are taken, one for each preset channel; if the
            // layout has fewer, fewer outputs are added.
            var presetDsp = derivedDevice.Layout.OutputDsps.OrderBy(i => i.ChannelNo).Take(preset.OutputChannels.Count).ToList();
            presetDsp.ForEach(i => driveModule.Add(i));

            byte[] sourcePreset;
            DevicePresetParseMetadata presetParseMetadata;

            using (var devicePresetMetadataProvider = _devicePresetMetadataProvider.CreateExport())

            using (var factory = _devicePresetFactory.CreateExport())
            {                
                presetParseMetadata = devicePresetMetadataProvider.Value.Fetch(info.ModelNo, info.InterfaceNo);
                // The policy is picked from the target's model number, so the policy decides how
                // the preset is converted for that model.
                GetPreset((Daltetia.Host.Infrastructure.IoC.SupportedModelTypes)device.DeviceInfo.ModelNo);
                // The policy has to be applied before the device preset is serialized from the
                // module.
                this._presetPolicy.Apply(preset, driveModule);
                sourcePreset = factory.Value.CreateDevicePreset(driveModule, presetParseMetadata, device.DeviceInfo);
            }

            return sourcePreset;

        }

        /// <summary>
        /// Gets the preset.
        /// </summary>
        /// <param name="model">The model.</param>
        private void GetPreset(Daltetia.Host.Infrastructure.IoC.SupportedModelTypes model)
        {
            // The first export that lists the model wins, so models must not overlap between
            // policies. If no export lists the model, First() throws InvalidOperationException.
            this._presetPolicy = this._presetPolicies.First(i => i.Metadata.SupportedModels.Contains(model)).CreateExport().Value;
        }
    }
}
