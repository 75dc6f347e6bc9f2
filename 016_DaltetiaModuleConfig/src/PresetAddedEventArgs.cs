/*
 * Event data naming the added preset; only this assembly can set it.
 */
namespace Daltetia.ModuleConfig {
	using System;

	public sealed class PresetAddedEventArgs : EventArgs {
		public DriveModulePresetInfo PresetInfo { get; internal set; }
	}
}
