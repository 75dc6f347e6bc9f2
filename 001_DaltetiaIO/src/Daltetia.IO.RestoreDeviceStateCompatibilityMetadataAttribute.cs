/*
 * MEF export attribute that registers a class under the IRestoreDeviceStateCompatibilityProvider
 * contract. It publishes an archive content type as metadata, readable through
 * IRestoreDeviceStateCompatibilityProviderMetadata.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace Daltetia.IO
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    [DebuggerStepThrough]
    public sealed class RestoreDeviceStateCompatibilityMetadataAttribute : ExportAttribute, IRestoreDeviceStateCompatibilityProviderMetadata
    {
        private ArchiveContentType _contentType;
        public ArchiveContentType ContentType => _contentType;
        public RestoreDeviceStateCompatibilityMetadataAttribute(ArchiveContentType contentType) : 
            base(typeof(IRestoreDeviceStateCompatibilityProvider))
        {
            _contentType = contentType;
        }
    }
}
