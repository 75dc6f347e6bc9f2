/*
 * Two plain auto-properties, NotifyVendor and UserMessage; setting them raises no change
 * notification.
 */
namespace Daltetia.Host.ViewModel
{
    using Prism.Mvvm;

    internal sealed class UserFriendlyNotificationExceptionOccuredViewModel : BindableBase
    {
        public bool NotifyVendor { get; set; }

        public string UserMessage
        {
            get; set;
        }
    }
}
