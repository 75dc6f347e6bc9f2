/*
 * Holds one settable flag, NotifyVendor, which raises no change notification.
 */
using Prism.Mvvm;

namespace Daltetia.Host.ViewModel
{
    internal sealed class UserNotificationExceptionOccuredViewModel : BindableBase
    {
        public bool NotifyVendor { get; set; }
    }
}
