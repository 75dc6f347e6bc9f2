/*
 * Derives from AuthorisationViewModel without adding members, so it carries only the inherited
 * OemTitle property.
 */
using System.ComponentModel.Composition;
using System.Security;

using Prism.Commands;
using Prism.Mvvm;

using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Host.ViewModel {
    internal sealed class AuthorisationDbugViewModel : AuthorisationViewModel {
  
    }
}
