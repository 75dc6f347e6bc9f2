/*
 * Non-shared MEF part that builds a sample device model layout and a DriveModule on its first
 * input channel. The importing constructor creates each factory product, calls Build and then
 * disposes the products. The parameterless constructor leaves both properties unset until Build is
 * called.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;

namespace Daltetia.ModulePreset.Infrastructure.Providers;

[Export]
[PartCreationPolicy(CreationPolicy.NonShared)]
// ReSharper disable once InconsistentNaming
internal sealed class PrototypicalDriveModuleBuilder
{
	[ImportingConstructor]
	public PrototypicalDriveModuleBuilder(
		ExportFactory<IDeviceModelFactory> deviceModelFac,
		ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider,
		Lazy<IOemBrandingInfoProvider> oemProvider)
	{
		using (var deviceModelExport = deviceModelFac.CreateExport())
		{
			using (var initializerExport = initializerProvider.CreateExport()) Build(deviceModelExport.Value, initializerExport.Value, oemProvider.Value);
		}
	}

	public PrototypicalDriveModuleBuilder()
	{
	}


	public void Build(
		IDeviceModelFactory deviceModelFac,
		IInitialiseDeviceEntityProvider initializerProvider,
		IOemBrandingInfoProvider oemProvider)
	{
		var ois = oemProvider.Fetch().ToList();
		var ifInfo = deviceModelFac.FetchAllInterfaceInfo().ToList();
		// Picks the first model of the default OEM with 8 outputs, 4 inputs and an "F" in its
		// name. First throws if there is none.
		var modelInfo =
			oemProvider
				.DefaultOem
				.SupportedModels
				.First(i => i.Outputs == 8 && i.Inputs == 4 && i.ModelName.Contains("F"));
		// From that model's interface entries, this takes the highest interface number. First
		// throws if the model has none.
		var ifNumber = ifInfo
			.Where(i => i.ModelNumber == modelInfo.ModelNumber)
			.OrderByDescending(i => i.InterfaceNumber)
			.First()
			.InterfaceNumber;
		Model48 = deviceModelFac.Create(modelInfo.ModelNumber, ifNumber, false);
		initializerProvider.Parse(modelInfo.ModelNumber, ifNumber, Model48.AllEntities);
		// The DriveModule is bound to a MockDevice and to input channel 0, so the layout must have
		// at least one input channel.
		DriveModule = new DriveModule(new MockDevice(), Model48.InputChannels[0]);
	}

	#region Public Properties

	// ReSharper disable once InconsistentNaming
	public IDeviceModelLayout Model48 { get; private set; }
	public DriveModule DriveModule { get; private set; }

	#endregion //Public Properties
}
