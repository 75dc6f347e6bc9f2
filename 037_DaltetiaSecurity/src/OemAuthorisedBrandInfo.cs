using System.Diagnostics;

namespace Daltetia.Security
{
    /// <summary>
    /// Intercambiable por <see cref="AuthorisedBrandInfoBase"/>. Marca seleccionada del proveedor. <see cref="CurrentBrandPrincipal.CurrentBrand"/>. 
    /// </summary>
    [DebuggerDisplay("OEM Brand: {Name,nq} {Id}")]
    public sealed class OemAuthorisedBrandInfo : AuthorisedBrandInfoBase
    {
        /// <summary>
        /// The constructor is internal, so instances are created only inside this assembly.
        /// </summary>
        internal OemAuthorisedBrandInfo(string id, string name) : base(id, name)
        {
        }
    }
}
