using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using Daltetia.Data;
using Daltetia.Xml;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    ///     Class that fetches and deserializes an instance of type <see cref="DeviceSettingArchiveParseMetadata" />.
    /// </summary>
    [Export(typeof(IDeviceSettingsArchiveParseMetadataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceSettingsArchiveParseMetadataXmlProvider : IDeviceSettingsArchiveParseMetadataProvider
    {
        /// <summary>
        ///     Backing field.
        /// </summary>
        private readonly ExportFactory<ResourcesProvider> _resourcesFactory;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceSettingsArchiveParseMetadataXmlProvider" /> class.
        /// </summary>
        /// ###
        /// <param name="resources">Backing field.</param>
        [ImportingConstructor]
        public DeviceSettingsArchiveParseMetadataXmlProvider(ExportFactory<ResourcesProvider> resources)
        {
            _resourcesFactory = resources;
        }

        /// <summary>
        ///     Fetches and deserializes an instance of type <see cref="DeviceSettingArchiveParseMetadata" />.
        /// </summary>
        /// ###
        /// <param name="modelNumber">Model number.</param>
        /// <param name="interfaceNumber">Interface number.</param>
        /// ###
        /// <exception cref="ResourceException">Failed to fetch.</exception>
        /// <exception cref="SerializationException">Invalid metadata.</exception>
        /// <returns>Instance of type <see cref="DeviceSettingArchiveParseMetadata" />.</returns>
        public DeviceSettingArchiveParseMetadata Fetch(int modelNumber, int interfaceNumber)
        {
            // The resource name holds both numbers. For example, model 9 on interface 4 gives
            // "device.settings.archive.parse.metadata.9.4.gz", and the content is gzip-compressed
            // XML.
            var resourceName = $"device.settings.archive.parse.metadata.{modelNumber}.{interfaceNumber}.gz";
            // A new ResourcesProvider export is made for each call and disposed when the block
            // ends.
            using (ExportLifetimeContext<ResourcesProvider> context = _resourcesFactory.CreateExport())
            {
                using (Stream stream = context.Value.Fetch(resourceName))
                {
                    // A null stream means no settings metadata exists for this pair. It is
                    // reported as a ResourceException with the model and interface numbers in
                    // Data.
                    if (stream is null)
                    {
                        var ex = new ResourceException(Properties.Resources.DeviceSettingsArchiveParsingMetadataResourceMissingExMsg);
                        ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                        ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                        throw ex;
                    }

                    DeviceSettingArchiveParseMetadata returnValue;
                    using (stream)
                    {
                        // By default, disposing the decompressing stream also closes the resource
                        // stream.
                        using (Stream compressedStream = new GZipStream(stream, CompressionMode.Decompress))
                        {
                            returnValue = XmlFile.Deserialize<DeviceSettingArchiveParseMetadata>(compressedStream);
                        }
                    }

                    // The numbers stored in the XML must match the requested pair. A mismatch
                    // raises SerializationException rather than returning metadata meant for
                    // another device.
                    if (returnValue.InterfaceNumber != interfaceNumber || returnValue.ModelNumber != modelNumber)
                    {
                        throw new SerializationException();
                    }

                    return returnValue;
                }
            }
        }
    }
}
