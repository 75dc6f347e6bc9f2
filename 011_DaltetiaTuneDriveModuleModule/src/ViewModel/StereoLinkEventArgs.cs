using System;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Arguments of a stereo link notification (StereoLinkEventHandler).
    /// </summary>
    public sealed class StereoLinkEventArgs : EventArgs
    {
    }
}
