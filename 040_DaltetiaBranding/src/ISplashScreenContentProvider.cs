/*
 * Exposes one readable and writable version text property for splash screen content.
 */
namespace Daltetia.Branding
{
    public interface ISplashScreenContentProvider
    {
        string VersionText { get; set; }
    }
}
