/*
 * Composition metadata naming the archive content type a compatibility provider handles.
 */
namespace Daltetia.IO
{
    public interface IRestoreDeviceStateCompatibilityProviderMetadata
    {
        ArchiveContentType ContentType { get; }
    }
}
