/*
 * MEF exports one shared instance of this view model, which declares no members beyond what
 * BindableBase provides.
 */
using System.ComponentModel.Composition;

using Prism.Commands;
using Prism.Mvvm;

using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Host.ViewModel {
    [Export(typeof(AppExceptionsFlyoutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AppExceptionsFlyoutViewModel : BindableBase {

    }
}
