/*
 * Event data naming the removed folder; only this assembly can set it.
 */
namespace Daltetia.ModuleConfig {
	using System;

	public sealed class FolderRemovedEventArgs : EventArgs {
		public Folder Folder { get; internal set; }
	}
}
