/*
 * Event data carrying one flag, IsDeviceFolder, settable only inside this assembly.
 */
namespace Daltetia.ModuleConfig {
	using System;

	public sealed class FolderConvertedEventArgs : EventArgs {
		public bool IsDeviceFolder { get; internal set; }
	}
}
