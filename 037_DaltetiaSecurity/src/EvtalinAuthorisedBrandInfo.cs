using System.Diagnostics;

namespace Daltetia.Security
{
    /// <summary>
    /// Intercambiable por <see cref="AuthorisedBrandInfoBase"/>. Marca seleccionada de línea de <see cref="CurrentBrandPrincipal.CurrentBrand"/>.
    /// </summary>
    [DebuggerDisplay("Evtalin Brand: {Name,nq} {Id}")]
    public sealed class EvtalinAuthorisedBrandInfo : AuthorisedBrandInfoBase
    {
        /// <summary>
        /// The constructor is internal, so instances are created only inside this assembly.
        /// </summary>
        internal EvtalinAuthorisedBrandInfo(string id, string name) : base(id, name)
        {
        }
    }
}
