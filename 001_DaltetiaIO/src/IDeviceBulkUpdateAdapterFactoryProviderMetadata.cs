/*
 * Composition metadata naming the archive content type a bulk-update factory provider handles.
 */
namespace Daltetia.IO
{
    public interface IDeviceBulkUpdateAdapterFactoryProviderMetadata
    {
        ArchiveContentType ContentType { get; }
    }
}
