/*
 * Metadata view of the archive content type, read from bulk-update factory exports.
 */
using System.ComponentModel.Composition;

namespace Daltetia.IO
{
    public interface IDeviceBulkUpdateAdapterFactoryProviderMetadata 
    {
        ArchiveContentType  ContentType { get;}
    }
}
