/*
 * Export attribute that registers a class under the bulk-update adapter factory provider contract
 * and attaches the archive content type as composition metadata, so an importer can pick a
 * provider by content type.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace Daltetia.IO
{
    [DebuggerStepThrough]
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeviceBulkUpdateAdapterFactoryProviderMetadataAttribute :
        ExportAttribute,
        IDeviceBulkUpdateAdapterFactoryProviderMetadata
    {
        private ArchiveContentType _contentType;

        public ArchiveContentType ContentType => _contentType;

        /// <summary>
        /// The export contract is fixed to the provider interface; only the content type differs
        /// between decorated classes.
        /// </summary>
        public DeviceBulkUpdateAdapterFactoryProviderMetadataAttribute(ArchiveContentType contentType)
            : base(typeof(IDeviceBulkUpdateAdapterFactoryProvider))
        {
            _contentType = contentType;
        }
    }
}
