namespace Daltetia.Security
{
    /// <summary>
    /// Provides the event data for the <see cref="CurrentBrandPrincipal.BrandChanged"/>
    /// process.
    /// </summary>
    public sealed class BrandPrincipalChangeEventArgs
    {
        /// <summary>
        /// Gets or sets the account information used before the session
        /// was updated.
        /// </summary>
        public AuthorisedBrandInfoBase FromBrand { get; set; }

        /// <summary>
        /// Gets or sets the account information after the session was
        /// updated.
        /// </summary>
        public AuthorisedBrandInfoBase ToBrand { get; set; }
    }
}
