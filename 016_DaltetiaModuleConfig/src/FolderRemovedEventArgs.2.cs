/*
 * Carries the removed folder, as Folder's removal and MoveTo code set it.
 */
using System;

namespace Daltetia.ModuleConfig
{
    public sealed class FolderRemovedEventArgs
        : EventArgs
    {
        public Folder Folder
        {
            get;
            internal set;
        }
    }
}
