/*
 * Carries the preset a folder lost through a removal, a committed NoCommit change or a preset's
 * MoveTo.
 */
using System;

namespace Daltetia.ModuleConfig
{
    public sealed class PresetRemovedEventArgs
        : EventArgs
    {
        public DriveModulePresetInfo PresetInfo 
        { 
            get; 
            internal set; 
        }
    }
}
