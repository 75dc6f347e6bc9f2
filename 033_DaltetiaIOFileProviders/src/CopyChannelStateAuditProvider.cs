using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Branding;

namespace Daltetia.IO.File.Providers
{
	/// <summary>
	/// Compares the channel counts of a source device with those of a destination device and reports any mismatch as warnings.
	/// </summary>
	[Export(typeof(CopyChannelStateAuditProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class CopyChannelStateAuditProvider
	{
		private readonly IOemBrandingInfoProvider _oemBrandingProvider;

		[ImportingConstructor]
		public CopyChannelStateAuditProvider(
			IOemBrandingInfoProvider oemBrandingProvider
		)
		{
			_oemBrandingProvider = oemBrandingProvider;
		}

		/// <summary>
		/// Adds warnings when the source device has a different number of input or output channels than the destination device.
		/// </summary>
		/// <param name="sourceInfo">Used to look up the OEM brand number and the model number on this object.</param>
		/// <param name="destinationDevice">Although we don't use this parameter to alter the state of the destination device/ we do take
		/// a look at channel property values on this device.
		/// </param>
		/// <param name="warnings">Back the warnings to this object.</param>
		public void Parse(SourceDeviceInfoLiteDb sourceInfo, IDevice destinationDevice, List<string> warnings)
		{
			// First throws when the source brand or model is not listed, and no warnings are added
			// in that case. Equal channel counts add no warnings.
			IEnumerable<IOemInfo> brandingInfos = _oemBrandingProvider.Fetch();

			IOemInfo brandInfo = brandingInfos.First(i => i.Id == sourceInfo.OemBrandId);

			ISupportedDeviceModel modelInfo = brandInfo.SupportedModels.First(i => i.ModelNumber == sourceInfo.ModelNo);

			// A negative delta means the destination has more inputs than the source. For example,
			// 4 source inputs against 6 destination inputs gives -2.
			int inputGeometryDelta = modelInfo.Inputs - destinationDevice.DeviceInfo.InputChannelCount;

			if (inputGeometryDelta < 0)
			{
				// Inputs are lettered from A. With 4 source and 6 destination inputs, the source
				// covers A,B,C,D and E,F are surplus.
				List<char> sourceChannels = Enumerable.Range(0, modelInfo.Inputs).Select(i => (char)(65 + i)).ToList();

				List<char> surplusChannels = Enumerable.Range(modelInfo.Inputs, System.Math.Abs(inputGeometryDelta)).Select(i => (char)(65 + i)).ToList();

				warnings.Add(Properties.Resources.SourceDeviceHasFewerInputChannels);

				warnings.Add(
					string.Format(
						Properties.Resources.AffectedInputChannelsWarning1,
						string.Join(",", sourceChannels),
						string.Join(",", surplusChannels)
					)
				);
			}
			else if (inputGeometryDelta > 0)
			{
				// Here the source has more inputs, so the lists name the destination's inputs and
				// the source inputs it has no room for. For example, 6 against 4 gives A,B,C,D and
				// E,F.
				List<char> destinationChannels = Enumerable.Range(0, destinationDevice.DeviceInfo.InputChannelCount).Select(i => (char)(65 + i)).ToList();

				List<char> surplusChannels = Enumerable.Range(destinationDevice.DeviceInfo.InputChannelCount, System.Math.Abs(inputGeometryDelta)).Select(i => (char)(65 + i)).ToList();

				warnings.Add(Properties.Resources.SourceDeviceHasMoreInputChannels);

				warnings.Add(string.Format(
					Properties.Resources.AffectedInputChannelsWarning2,
					string.Join(",", destinationChannels),
					string.Join(",", surplusChannels))
				);
			}

			int outputGeometryDelta = modelInfo.Outputs - destinationDevice.DeviceInfo.OutputChannelCount;

			if (outputGeometryDelta < 0)
			{
				// Outputs are numbered from 1, unlike inputs. With 2 source and 4 destination
				// outputs, this lists 1,2 with surplus 3,4.
				List<string> sourceChannels = Enumerable.Range(1, modelInfo.Outputs).Select(i => i.ToString()).ToList();

				List<string> surplusChannels = Enumerable.Range(modelInfo.Outputs + 1, System.Math.Abs(outputGeometryDelta)).Select(i => i.ToString()).ToList();

				warnings.Add(Properties.Resources.SourceDeviceHasFewerOutputChannels);

				warnings.Add(string.Format(
					Properties.Resources.AffectedOutputChannelsWarning1, string.Join(",", sourceChannels),
					string.Join(",", surplusChannels))
				);
			}
			else if (outputGeometryDelta > 0)
			{
				// With 4 source and 2 destination outputs, this lists 1,2 with surplus 3,4.
				List<string> sourceChannels = Enumerable.Range(1, destinationDevice.DeviceInfo.OutputChannelCount).Select(i => i.ToString()).ToList();

				List<string> surplusChannels = Enumerable
					.Range(destinationDevice.DeviceInfo.OutputChannelCount + 1, System.Math.Abs(outputGeometryDelta))
					.Select(i => i.ToString())
					.ToList();

				warnings.Add(Properties.Resources.SourceDeviceHasMoreOutputChannels);

				warnings.Add(string.Format(
					Properties.Resources.AffectedOutputChannelsWarning2,
					string.Join(",", sourceChannels),
					string.Join(",", surplusChannels))
				);
			}
		}
	}
}
