namespace Daltetia.Security
{
    /// <summary>
    /// Provides the event data for the
    /// <see cref="CurrentUserSecuityPrincipal.SessionChanged"/> event.
    /// </summary>
    public sealed class CurrentUserSessionChangeEventArgs
    {
        /// <summary>
        /// Gets or sets the account information used before the session
        /// was updated.
        /// </summary>
        public AccountInfo FromUser { get; set; }

        /// <summary>
        /// Gets or sets the account information after the session was
        /// updated.
        /// </summary>
        public AccountInfo ToUser { get; set; }

        /// <summary>
        /// Provides a model representing an oem's account information on
        /// session changes.
        /// </summary>
        public sealed class AccountInfo
        {
            /// <summary>
            /// Gets or sets the account's type.
            /// </summary>
            public AuthorisedUserType UserType { get; set; }

            /// <summary>
            /// Gets or sets the account's hide level.
            /// </summary>
            public int HideLevel { get; set; }
        }
    }
}
