using Prism.Mvvm;

namespace Daltetia.Host.ViewModel;

/// <summary>
///    Base authorisation workflow view model.
/// </summary>
internal class AuthorisationViewModel : BindableBase
{
   /// <summary>
   /// Plain auto-property: later assignments raise no change notification for bindings.
   /// </summary>
   public string OemTitle { get; set; }
}
