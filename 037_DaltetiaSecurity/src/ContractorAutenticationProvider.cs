using Daltetia.IO;
using System;
using System.ComponentModel.Composition;
using Daltetia.Security.Properties;

namespace Daltetia.Security
{
    /// <summary>
    /// Objeto encargado de la autenticación del contratista.
    /// NOT IMPLEMENTED.
    /// </summary>
    [Export(typeof(ContractorAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ContractorAutenticationProvider
    {
        /// <summary>
        /// NO IMPLEMENTADO
        /// </summary>
        /// <param name="device"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Authenticate(IDevice device, string password)
        {
            // The start check comes first, so an unstarted principal is reported before anything
            // else.
            if (!CurrentUserSecuityPrincipal.IsStarted) throw new InvalidOperationException(Resources.String6);
            throw new NotImplementedException(Properties.Resources.String7);
        }
    }
}
