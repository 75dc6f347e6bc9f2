/*
 * Carries the preset a folder gained through AddPreset, a committed replacement or a preset's
 * MoveTo.
 */
using System;

namespace Daltetia.ModuleConfig
{
    public sealed class PresetAddedEventArgs
        : EventArgs
    {
        public DriveModulePresetInfo PresetInfo 
        { 
            get; 
            internal set; 
        }
    }
}
