namespace Daltetia.Security
{
    /// <summary>
    /// Carries only user type and hide level; the account id is not included.
    /// </summary>
    public sealed class SecuityPrincipalChangeEventArgs //needs only to be visible to the receiver, no prism needed
    {
        public AccountInfo FromUser { get; set; }
        public AccountInfo ToUser { get; set; }

        public sealed class AccountInfo
        {
            public AuthorisedUserType UserType { get; set; }
            public int HideLevel { get; set; }
        }
    }
}
