/*
 * Exposes only a read-only name for splash screen content metadata.
 */
namespace Daltetia.Branding
{
    public interface ISplashScreenContentMetadata
    {
        string Name { get; }
    }
}
