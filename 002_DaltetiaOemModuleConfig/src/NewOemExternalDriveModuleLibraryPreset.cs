/*
 * Holds one slot's preset: a single input channel configuration and its output channel
 * configurations, with Clone deep-copying the whole tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.Oem.ModuleConfig
{
	public sealed class NewOemExternalDriveModuleLibraryPreset : ICloneable
	{
		public int SlotNumber { get; set; }
		public OemExternalInputDspConfig InputChannel { get; set; }
		public Collection<OemExternalOutputDspConfig> OutputChannels { get; set; }

		public object Clone()
		{
			// InputChannel and OutputChannels must both be non-null. Each output is cloned into a
			// new list, so edits to the copy leave the source unchanged.
			return new NewOemExternalDriveModuleLibraryPreset
			{
				InputChannel = (OemExternalInputDspConfig)InputChannel.Clone(),
				OutputChannels = new Collection<OemExternalOutputDspConfig>(OutputChannels.Select(i => (OemExternalOutputDspConfig)i.Clone()).ToList()),
				SlotNumber = SlotNumber
			};
		}
	}
}
