/*
 * Turns a library preset into a device preset for one device model. It builds the model layout and
 * assembles a drive module on a throwaway mock device from the first input channel and the
 * lowest-numbered outputs. The policy registered for that model then applies the preset, and the
 * device preset factory produces the result using the model's parse metadata. Every factory export
 * is created and disposed within the call.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Policies;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.OemModulePreset.Features.Module.DevicePresets
{
    [Export(typeof(IPresetBuilder)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PresetBuilder : IPresetBuilder
    {
        private readonly IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> _presetPolicies;
        private readonly ExportFactory<IDevicePresetFactory> _devicePresetFactory;
        private readonly ExportFactory<IDeviceModelFactory> _deviceModelFactory;
        private readonly ExportFactory<IDevicePresetParseMetadataProvider> _devicePresetMetadataProvider;

        [ImportingConstructor]
        public PresetBuilder([ImportMany]IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> presetPolicies,
            ExportFactory<IDevicePresetFactory> devicePresetFactory,
            ExportFactory<IDeviceModelFactory> deviceModelFactory,
            ExportFactory<IDevicePresetParseMetadataProvider> devicePresetMetadataProvider)
        {
            _presetPolicies = presetPolicies;
            _devicePresetFactory = devicePresetFactory;
            _deviceModelFactory = deviceModelFactory;
            _devicePresetMetadataProvider = devicePresetMetadataProvider;
        }
        public byte[] Build(IDeviceInfo deviceInfo, Func<IDriveModuleLibraryPreset> presetLoader, bool isForDeviceMemory)
        {
            var modelLayout = default(IDeviceModelLayout);
            // The factory export is disposed at once; only the layout it created is kept.
            using (var deviceModelFactory = _deviceModelFactory.CreateExport())
                 modelLayout = deviceModelFactory.Value.Create(deviceInfo.ModelNo, deviceInfo.InterfaceNo, deviceInfo.IsDanteInstalled);

            var sourcePreset = presetLoader.Invoke();
            var tempDevice = new MockDevice();
            tempDevice.Layout = modelLayout;

            var driveModule = new DriveModule(tempDevice, tempDevice.Layout.InputChannels[0]);
            // Clears the module's default outputs. ToList copies them first so Remove does not
            // alter the sequence being walked.
            driveModule.Outputs.ToList().ForEach(driveModule.Remove);

            // Example: a preset with 3 output channels on a layout with outputs 1 to 8 uses
            // channels 1, 2 and 3. If the layout has fewer outputs, Take returns them all.
            var outputsInUse = tempDevice.Layout.OutputDsps.OrderBy(i => i.ChannelNo).Take(sourcePreset.OutputChannels.Count).ToList();
            outputsInUse.ForEach(i => driveModule.Add(i));

            SupportedModelTypes supportedModel = (SupportedModelTypes)deviceInfo.ModelNo;

            using (var metaProEf = _devicePresetMetadataProvider.CreateExport())
            using (var devicePresetFactoryEf = _devicePresetFactory.CreateExport())
            using (var presetPolicyEf = _presetPolicies.First(i => i.Metadata.SupportedModels.Contains(supportedModel)).CreateExport())
            {
                var parseMetadata = metaProEf.Value.Fetch(deviceInfo.ModelNo, deviceInfo.InterfaceNo);
                presetPolicyEf.Value.Apply(sourcePreset, driveModule, isForDeviceMemory);

                return devicePresetFactoryEf.Value.CreateDevicePreset(driveModule, parseMetadata, deviceInfo);
            }
        }
    }
}
