/*
 * A Prism bindable view model in which UserMessage raises change notification through SetProperty,
 * while the NotifyVendor auto-property raises none when set.
 */
using System.Threading.Channels;
using Daltetia.Host.Events;
using Daltetia.Host.Views;
using log4net;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;

namespace Daltetia.Host.ViewModel;

sealed class UserFriendlyNotificationExceptionOccuredViewModel : BindableBase
{
    private string _userMessage;
    public bool NotifyVendor { get; set; }
    public string UserMessage
    {
        get => _userMessage;
        set => SetProperty(ref _userMessage, value);
    }
}
