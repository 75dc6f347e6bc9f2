/*
 * Delegate for stereo link events, carrying StereoLinkEventArgs.
 */
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public delegate void StereoLinkEventHandler(object sender, StereoLinkEventArgs e);
}
