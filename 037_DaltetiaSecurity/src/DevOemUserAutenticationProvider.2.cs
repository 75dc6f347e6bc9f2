/*
 * Lets a developer sign in as a given brand's OEM account without a password. This works only when
 * a debugger is attached or the session is in debug mode, and only for callers from assemblies
 * whose names start with Daltetia. It then records the brand Id for the debug session and switches
 * the current user to that OEM account.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using Daltetia.Branding;
using Daltetia.Dbug;
using Daltetia.Diagnostics;
using Daltetia.Session;

namespace Daltetia.Security
{
    [Export(typeof(DevOemUserAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class DevOemUserAutenticationProvider
    {
        public bool Authenticate(AuthorisedBrandInfoBase brandAccount)
        {
            if (!Debugger.IsAttached && !CurrentSessionConfiguration.IsDebugMode)
            {
                throw new InvalidOperationException(Properties.Resources.String8);
            }
            var callingAssembly = Assembly.GetCallingAssembly();
            // Only assemblies whose name starts with "Daltetia" may call this; the comparison is
            // case-sensitive.
            if (!callingAssembly.GetName().Name.StartsWith("Daltetia"))
            {
                throw new InvalidOperationException(Properties.Resources.String10);
            }

            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                DebugSessionMemento.LastAccountId = brandAccount.Id; //last account
            }
            // ChangeToOemAccount looks the Id up in the OEM list given to its Initialise and
            // throws if it is absent, so true is returned only after a successful switch.
            CurrentUserSecuityPrincipal.ChangeToOemAccount(brandAccount.Id); //make loaded brand guy as the logged in user
            return true;
        }
    }
}
