/*
 * Holds an OemTitle string as a plain auto-property, so assigning it raises no PropertyChanged for
 * bindings.
 */
using System.ComponentModel.Composition;
using System.Security;

using Prism.Commands;
using Prism.Mvvm;

using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Host.ViewModel {
    internal class AuthorisationViewModel : BindableBase {

        public string OemTitle { get; set; }
    }
}
