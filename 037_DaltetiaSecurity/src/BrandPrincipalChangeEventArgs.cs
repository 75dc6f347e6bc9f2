using Daltetia.Branding;

namespace Daltetia.Security
{
    /// <summary>
    /// Argumento de eventos de <see cref="CurrentBrandPrincipal.CurrentBrandChanged"/>. 
    /// </summary>
    public sealed class BrandPrincipalChangeEventArgs
    {
        /// <summary>
        /// Creadenciales previas a la generación del evento
        /// </summary>
        public AuthorisedBrandInfoBase FromBrand { get; set; }
        /// <summary>
        /// Credenciales establecidas a través de generación del evento
        /// </summary>
        public AuthorisedBrandInfoBase ToBrand { get; set; }
    }
}
