using System.ComponentModel.Composition;

using Prism.Mvvm;

namespace Daltetia.Host.ViewModel;

/// <summary>
///    Application logs flyout view model.
/// </summary>
[Export(typeof(AppExceptionsFlyoutViewModel))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class AppExceptionsFlyoutViewModel : BindableBase
{ }
