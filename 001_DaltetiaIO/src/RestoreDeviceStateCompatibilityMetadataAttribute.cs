/*
 * Export attribute that registers a class under the restore compatibility provider contract and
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
    public sealed class RestoreDeviceStateCompatibilityMetadataAttribute :
        ExportAttribute,
        IRestoreDeviceStateCompatibilityProviderMetadata
    {
        private ArchiveContentType _contentType;

        public ArchiveContentType ContentType => _contentType;

        /// <summary>
        /// The export contract is fixed; only the content type differs between decorated classes.
        /// </summary>
        public RestoreDeviceStateCompatibilityMetadataAttribute(ArchiveContentType contentType)
            : base(typeof(IRestoreDeviceStateCompatibilityProvider))
        {
            _contentType = contentType;
        }
    }
}
