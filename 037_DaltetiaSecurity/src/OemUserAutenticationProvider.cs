using Daltetia.Diagnostics;
using System.ComponentModel.Composition;
using Prism.Events;
using System.Security;
using Daltetia.Dbug;
using System.Diagnostics;
using Daltetia.Session;

namespace Daltetia.Security
{
    /// <summary>
    /// Objeto que se encarga de autenticar accesos de usuarios por parte del proveedor.
    /// </summary>
    [Export(typeof(OemUserAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OemUserAutenticationProvider
    {
        readonly System.ComponentModel.Composition.ExportFactory<OemPasswordAutenticationProvider> _provider;
        readonly IEventAggregator _eva;

        [ImportingConstructor]
        internal OemUserAutenticationProvider(IEventAggregator eva, ExportFactory<OemPasswordAutenticationProvider> provider)
        {
            _provider = provider;
            _eva = eva;
        }
        /// <summary>
        /// Evalúa si la contraseña proporcionada por un proveedor es válida, una vez que la validación sea exitosa procede con establecer como la sesión actual de uso a través de <see cref="CurrentUserSecuityPrincipal"/>.
        /// </summary>
        /// <param name="password"></param>
        /// <returns>True si la contraseña corresponde a alguno de los usuarios proveedores y se le permitió el acceso</returns>

        public IAuthenticationResult Authenticate(SecureString password)
        {
            // Checked before an export is created. A null password throws here.
            if (password.Length == 0)
            {
                return new Result { Reason = "Password expected" };
            }
            string accountId;
            // The password provider, and the password copies it loaded, are disposed after every
            // attempt.
            using (var exportService = _provider.CreateExport())
            {                
                if (!exportService.Value.Authenticate(password, out accountId))
                {
                    var entry = new LogInformation
                    {
                        Title = Properties.Resources.String10
                    };                    
                    // The log entry carries no account, since none matched.
                    _eva.GetEvent<InsertInfoEvent>().Publish(entry);
                    return new Result { Reason = @"Password rejected" };
                }
            }
            var entry2 = new LogInformation
            {
                Title = string.Format(Properties.Resources.String11, accountId),
                Details = string.Format(Properties.Resources.String2, accountId)
            };
            _eva.GetEvent<InsertInfoEvent>().Publish(entry2);
            // The account is remembered for the debug session only while debugging.
            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                DebugSessionMemento.LastAccountId = accountId;
            }
            // Raises SessionChanged, so live HideLevelEvaluatorProvider instances re-evaluate for
            // the new account.
            CurrentUserSecuityPrincipal.ChangeToOemAccount(accountId);
            return new Result { IsAuthenticated = true, Reason = "authenticated" };
        }
        /// <summary>
        /// Setters are internal, so only this assembly fills in a result.
        /// </summary>
        class Result : IAuthenticationResult
        {
            public bool IsAuthenticated                         { get; internal set; }
            public string Reason                                { get; internal set; }
        }
    }
}
