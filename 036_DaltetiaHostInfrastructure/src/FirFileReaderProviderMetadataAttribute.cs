namespace Daltetia.Host.Infrastructure
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    /// <summary>
    ///     Exports <see cref="IFirFileReaderProvider"/> instances
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    [DebuggerStepThrough]
    public sealed class FirFileReaderProviderMetadataAttribute : ExportAttribute, IFirFileReaderMetadata
    {
        /// <summary>Initializes a new instance of the <see cref="FirFileReaderProviderMetadataAttribute" /> class.</summary>
        /// <param name="fileExtension">The supported file extensions.</param>
        public FirFileReaderProviderMetadataAttribute(params string[] fileExtension)
            : base(typeof(IFirFileReaderProvider))
        {
            // Surfaced as MEF export metadata under the IFirFileReaderMetadata contract, so
            // importers can pick a reader by extension without creating it.
            this.FileExtension = fileExtension;
        }

        /// <summary>Gets the supported file extensions.</summary>
        public string[] FileExtension { get; }
    }
}
