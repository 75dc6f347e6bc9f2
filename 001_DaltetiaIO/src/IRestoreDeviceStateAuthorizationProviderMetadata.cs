/*
 * Composition metadata naming the archive content type an authorization provider handles.
 */
namespace Daltetia.IO
{
    public interface IRestoreDeviceStateAuthorizationProviderMetadata
    {
        ArchiveContentType ContentType { get; }
    }
}
