namespace Daltetia.Host.ViewModel;

/// <summary>
///    Authorisation workflow debug view model.
/// </summary>
internal sealed class AuthorisationDbugViewModel : AuthorisationViewModel
{
}
