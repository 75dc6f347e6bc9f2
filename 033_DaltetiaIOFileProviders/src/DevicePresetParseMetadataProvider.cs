using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using Daltetia.Data;
using Daltetia.Xml;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    ///     Class that fetches and deserializes an instance of type <see cref="DevicePresetParseMetadata" />.
    /// </summary>
    [Export(typeof(IDevicePresetParseMetadataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DevicePresetParseMetadataProvider : IDevicePresetParseMetadataProvider
    {
        /// <summary>
        ///     Backing field.
        /// </summary>
        private readonly ExportFactory<ResourcesProvider> _resourcesFactory;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DevicePresetParseMetadataProvider" /> class.
        /// </summary>
        /// ###
        /// <param name="resources">Backing field.</param>
        [ImportingConstructor]
        public DevicePresetParseMetadataProvider(ExportFactory<ResourcesProvider> resources)
        {
            // This provider is NonShared, so each import gets its own instance.
            _resourcesFactory = resources;
        }

        /// <summary>
        ///     Fetches and deserializes an instance of type <see cref="DevicePresetParseMetadata" />.
        /// </summary>
        /// ###
        /// <param name="modelNumber">Model number.</param>
        /// <param name="interfaceNumber">Interface number.</param>
        /// ###
        /// <exception cref="ResourceException">Failed to fetch.</exception>
        /// <exception cref="SerializationException">Invalid settings.</exception>
        /// <returns>Instance of type <see cref="DevicePresetParseMetadata" />.</returns>
        public DevicePresetParseMetadata Fetch(int modelNumber, int interfaceNumber)
        {
            // The resource name holds both numbers. For example, model 5 on interface 2 gives
            // "device.preset.parse.metadata.5.2.gz", and the content is gzip-compressed XML.
            var resourceName = $"device.preset.parse.metadata.{modelNumber}.{interfaceNumber}.gz";
            // The ResourcesProvider export lives only for this call.
            using (ExportLifetimeContext<ResourcesProvider> context = _resourcesFactory.CreateExport())
            {
                using (Stream stream = context.Value.Fetch(resourceName))
                {
                    // A null stream means no preset metadata exists for this pair. The exception's
                    // Data carries both numbers so the missing pair can be identified.
                    if (stream is null)
                    {
                        var ex = new ResourceException(Properties.Resources.DevicePresetParsingMetadataResourceMissingExMsg);
                        ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                        ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                        throw ex;
                    }

                    DevicePresetParseMetadata returnValue;
                    using (stream)
                    {
                        // By default, disposing the GZipStream closes the resource stream too.
                        using (Stream compressedStream = new GZipStream(stream, CompressionMode.Decompress))
                        {
                            returnValue = XmlFile.Deserialize<DevicePresetParseMetadata>(compressedStream);
                        }
                    }

                    // The deserialized model and interface numbers must equal the requested ones;
                    // otherwise a SerializationException is raised instead of returning another
                    // device's metadata.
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
