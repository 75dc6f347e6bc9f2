/*
 * MEF export attribute that registers a class under the IRestoreDeviceStateAuthorizationProvider
 * contract. It carries an archive content type as metadata, which importers read through
 * IRestoreDeviceStateAuthorizationProviderMetadata.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace Daltetia.IO
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    [DebuggerStepThrough]
    public sealed class RestoreDeviceStateAuthorizationMetadataAttribute : ExportAttribute, IRestoreDeviceStateAuthorizationProviderMetadata
    {
        private ArchiveContentType _contentType;
        public ArchiveContentType ContentType => _contentType;
        public RestoreDeviceStateAuthorizationMetadataAttribute(ArchiveContentType contentType) : 
            base(typeof(IRestoreDeviceStateAuthorizationProvider))
        {
            _contentType = contentType;
        }
    }
}
