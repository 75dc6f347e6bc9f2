/*
 * Checks an OEM password through a freshly created OemPasswordAutenticationProvider. When the
 * check yields an OEM Id, it logs the login on the event aggregator and switches
 * CurrentUserSecuityPrincipal to that OEM account. Outcomes come back as a private Result that
 * carries a success flag and a short reason text.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Security;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Session;

namespace Daltetia.Security
{
    [Export(typeof(OemUserAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OemUserAutenticationProvider
    {
        #region private fields

        private readonly ExportFactory<OemPasswordAutenticationProvider> _provider;
        private readonly IEventAggregator _eva;
        #endregion

        [ImportingConstructor]
        internal OemUserAutenticationProvider(IEventAggregator eva, ExportFactory<OemPasswordAutenticationProvider> provider)
        {
            _provider = provider;
            _eva = eva;
        }
        /// <summary>
        /// Authenticates the specified password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public IAuthenticationResult Authenticate(SecureString password)
        {
            // An empty password is rejected before any checker is created, and the rejection is
            // not logged.
            if (password.Length == 0)
                return new Result { Reason = "Password expected" };

            string oemId;
            using (var oemPasswordCheker = _provider.CreateExport())
            {
                // The checker reports the matched OEM Id through oemId and is disposed before the
                // account switch below.
                if (!oemPasswordCheker.Value.Authenticate(password, out oemId))
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation 
                    { 
                        Title = Security.Properties.Resources.String10 
                    });
                    return new Result { Reason = "Password rejected" };
                }
            }
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = string.Format(Security.Properties.Resources.String11, oemId),
                Details = string.Format(Security.Properties.Resources.String2, oemId),
            });
            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                // Only debug sessions keep the last account Id, in the same place
                // DevOemUserAutenticationProvider writes it.
                Dbug.DebugSessionMemento.LastAccountId = oemId; //last account
            }
            // Sets the user type to Oem, marks a power user, raises the hide level to
            // UserLevels.OemLevel and raises SessionChanged.
            CurrentUserSecuityPrincipal.ChangeToOemAccount(oemId); //make loaded guy as the logged in user
            return new Result { IsAuthenticated = true, Reason = "authenticated" };
        }

        /// <summary>
        /// IsAuthenticated defaults to false, so failure results only set Reason.
        /// </summary>
        private class Result : IAuthenticationResult
        {
            public bool IsAuthenticated { get; internal set; }
            public string Reason { get; internal set; }
        }
    }
}
