/*
 * Mutable bundle for one device preset: object-method number items, an output count, two single
 * bytes and a name.
 */
namespace Daltetia.ModuleConfig {
	using System.Collections.Generic;

	public sealed class DevicePresetData {
		public IEnumerable<GarsanixObjectMethodNumber> Items { get; set; }
		public int OutputCount { get; set; }
		public byte Flags { get; set; }
		public byte Spare { get; set; }
		public string OemName { get; set; }
	}
}
