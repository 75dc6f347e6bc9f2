namespace Daltetia.Security
{
    /// <summary>
    /// Argumento del evento <see cref="CurrentUserSecuityPrincipal.SessionChanged"/>
    /// </summary>
    public sealed class SecuityPrincipalChangeEventArgs
    {
        /// <summary>
        /// Argumnetos previós al cambio generado por el evento.
        /// </summary>
        public AccountInfo FromUser { get; set; }
        /// <summary>
        /// Argumentos establecidos por el evento.
        /// </summary>
        public AccountInfo ToUser { get; set; }
        /// <summary>
        /// Objeto contenedor
        /// </summary>
        public sealed class AccountInfo
        {
            /// <summary>
            /// Tipo de usuario
            /// </summary>
            public AuthorisedUserType UserType { get; set; }
            /// <summary>
            /// Nivel de ocultamiento. <see cref="CurrentUserSecuityPrincipal.HideLevel"/>
            /// </summary>
            public int HideLevel { get; set; }
        }
    }
}
