/*
 * Delegate type for handlers that receive a sender and StereoLinkEventArgs.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public delegate void StereoLinkEventHandler(object sender, StereoLinkEventArgs e);
}
