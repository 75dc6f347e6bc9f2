/*
 * A Prism bindable view model holding only a NotifyVendor auto-property, so a change to it raises
 * no property-change notification for bindings.
 */
using System.Threading.Channels;
using Daltetia.Host.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Base;
using Daltetia.Host.Logging;
using Daltetia.Host.Model;
using Daltetia.Host.Services;
using Daltetia.Host.Services.Communication;
using Daltetia.Host.ViewModel.Base;
using Daltetia.Host.Views;
using log4net;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Data;

namespace Daltetia.Host.ViewModel;

sealed class UserNotificationExceptionOccuredViewModel : BindableBase
{
        public bool NotifyVendor { get; set; }
}
