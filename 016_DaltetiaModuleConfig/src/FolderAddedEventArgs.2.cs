/*
 * Carries the added folder; only this assembly can set it.
 */
using System;

namespace Daltetia.ModuleConfig
{
    public sealed class FolderAddedEventArgs
        : EventArgs
    {
        public Folder Folder { get; internal set; }
    }
}
