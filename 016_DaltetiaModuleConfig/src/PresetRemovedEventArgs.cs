/*
 * Event data naming the removed preset; only this assembly can set it.
 */
namespace Daltetia.ModuleConfig {
	using System;

	public sealed class PresetRemovedEventArgs : EventArgs {
		public DriveModulePresetInfo PresetInfo { get; internal set; }
	}
}
