/*
 * Export attribute that registers a class under the restore authorization provider contract and
 * attaches the archive content type as composition metadata, so an importer can select a provider
 * by content type.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace Daltetia.IO
{
    [DebuggerStepThrough]
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RestoreDeviceStateAuthorizationMetadataAttribute :
        ExportAttribute,
        IRestoreDeviceStateAuthorizationProviderMetadata
    {
        private readonly ArchiveContentType _contentType;

        public ArchiveContentType ContentType => _contentType;

        /// <summary>
        /// The export contract is fixed; only the content type differs between decorated classes.
        /// </summary>
        public RestoreDeviceStateAuthorizationMetadataAttribute(ArchiveContentType contentType)
            : base(typeof(IRestoreDeviceStateAuthorizationProvider))
        {
            _contentType = contentType;
        }
    }
}
