using Daltetia.Session;
using Daltetia.Dbug;
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;
using System.Reflection;
using Daltetia.Branding;

namespace Daltetia.Security
{
    /// <summary>
    /// Proveedor de credenciales para acceso de DESARROLLADOR.
    /// </summary>
    [Export(typeof(DevOemUserAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class DevOemUserAutenticationProvider
    {
        /// <summary>
        /// Inicia la sesión del proveedor indicado por el argumento.
        /// Solo disponible en modo de depuración. Siempre true.
        /// </summary>
        /// <param name="brandAccount"></param>
        /// <returns></returns>
        public bool Authenticate(AuthorisedBrandInfoBase brandAccount)
        {
            // Usable only with a debugger attached or in debug session mode.
            if (!Debugger.IsAttached && !CurrentSessionConfiguration.IsDebugMode) throw new InvalidOperationException(Properties.Resources.String8);
            var name = Assembly.GetCallingAssembly().GetName().Name;
            // Also refused unless the calling assembly's name starts with "Daltetia".
            if (!name.StartsWith("Daltetia")) throw new InvalidOperationException(Properties.Resources.String10);
            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                // Remembers the account in the debug session memento.
                DebugSessionMemento.LastAccountId = brandAccount.Id;
            }
            // Once here the method returns true; failure is reported only by the exceptions above.
            CurrentUserSecuityPrincipal.ChangeToOemAccount(brandAccount.Id);
            return true;
        }
    }
}
