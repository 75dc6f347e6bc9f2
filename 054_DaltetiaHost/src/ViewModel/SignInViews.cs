namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// Which part of the sign-in panel of the settings flyout is shown.
    /// </summary>
    public enum SignInViews
    {
        SignIn,
        SignOut,
        Busy,
        User,
        Authenticated
    }
}
