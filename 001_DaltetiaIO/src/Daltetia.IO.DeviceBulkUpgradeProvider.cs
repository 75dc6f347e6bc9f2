/*
 * MEF export attribute that registers a class under the IDeviceBulkUpdateAdapterFactoryProvider
 * contract. Because it is marked MetadataAttribute, its ContentType is published as export
 * metadata, which importers read through IDeviceBulkUpdateAdapterFactoryProviderMetadata.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace Daltetia.IO
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    [DebuggerStepThrough]
    public sealed class DeviceBulkUpdateAdapterFactoryProviderMetadataAttribute : ExportAttribute, IDeviceBulkUpdateAdapterFactoryProviderMetadata
    {
        private ArchiveContentType _contentType;
        public ArchiveContentType ContentType => _contentType;
        public DeviceBulkUpdateAdapterFactoryProviderMetadataAttribute(ArchiveContentType contentType) : 
            base(typeof(IDeviceBulkUpdateAdapterFactoryProvider))
        {
            _contentType = contentType;
        }
    }
}
