/*
 * Event data naming the added folder; only this assembly can set it.
 */
namespace Daltetia.ModuleConfig {
	using System;

	public sealed class FolderAddedEventArgs : EventArgs {
		public Folder Folder { get; internal set; }
	}
}
