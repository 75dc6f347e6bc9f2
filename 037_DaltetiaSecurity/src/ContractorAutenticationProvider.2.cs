/*
 * Gates contractor authentication on the user security principal having been started, throwing
 * InvalidOperationException with a resource message when MakeStarted has not yet been called.
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.IO;

namespace Daltetia.Security
{
    [Export(typeof(ContractorAutenticationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ContractorAutenticationProvider
    {
        public bool Authenticate(IDevice device, string password)
        {
            if(!CurrentUserSecuityPrincipal.IsStarted)
            {
                throw new InvalidOperationException(Properties.Resources.String6);
            }
            throw new NotImplementedException(Properties.Resources.String7);
        }
    }
}
