/*
 * Carries a device-folder flag for a conversion event, settable only inside this assembly.
 */
using System;

namespace Daltetia.ModuleConfig
{
    public sealed class FolderConvertedEventArgs
        : EventArgs
    {
        public bool IsDeviceFolder { get; internal set; }
    }
}
