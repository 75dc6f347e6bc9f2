/*
 * Loads clone-archive parse metadata for one model and interface pair from a gzip-compressed XML
 * resource. Fetch builds the resource name from the two numbers and borrows a ResourcesProvider
 * from the export factory for that call only. It then decompresses the stream, deserializes it
 * through XmlFile and checks that the result names the same model and interface. A missing
 * resource raises ResourceException with both numbers in its Data, and a mismatch raises
 * SerializationException. The part is exported as shared, so one instance serves all importers;
 * its only state is the factory.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using Daltetia.Data;
using Daltetia.Xml;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    ///     Class that fetches and deserializes an
    ///     instance of type
    ///     <see cref="DeviceCloneArchiveParseMetadata" />
    ///     .
    /// </summary>
    [Export(typeof(IDeviceCloneArchiveParseMetadataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceCloneArchiveParseMetadataXmlProvider :
        IDeviceCloneArchiveParseMetadataProvider
    {
        /// <summary>
        ///     Backing field.
        /// </summary>
        private readonly ExportFactory<ResourcesProvider> _resourcesFactory;

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="DeviceCloneArchiveParseMetadataXmlProvider" />
        ///     class.
        /// </summary>
        /// ###
        /// <param name="resources">
        ///     Backing field.
        /// </param>
        [ImportingConstructor]
        public DeviceCloneArchiveParseMetadataXmlProvider(
            ExportFactory<ResourcesProvider> resources)
        {
            _resourcesFactory = resources;
        }

        /// <summary>
        ///     Fetches and deserializes an instance of type
        ///     <see cref="DeviceCloneArchiveParseMetadata" />
        ///     .
        /// </summary>
        /// ###
        /// <param name="modelNumber">Model number.</param>
        /// <param name="interfaceNumber">Interface number.</param>
        /// ###
        /// <exception cref="ResourceException">Failed to fetch.</exception>
        /// <exception cref="SerializationException">Invalid metadata.</exception>
        /// <returns>
        ///     Instance of type
        ///     <see cref="DeviceCloneArchiveParseMetadata" />
        ///     .
        /// </returns>
        public DeviceCloneArchiveParseMetadata Fetch(int modelNumber, int interfaceNumber)
        {
            // Example: model 12 and interface 3 give
            // "device.clone.archive.parse.metadata.12.3.gz", so each pair needs its own resource.
            var resourceName =
                $"device.clone.archive.parse.metadata.{modelNumber}.{interfaceNumber}.gz";
            // Each call creates a fresh ResourcesProvider and disposes it when this block ends, so
            // no provider outlives a Fetch.
            using (ExportLifetimeContext<ResourcesProvider> context =
                _resourcesFactory.CreateExport())
            {
                using (Stream stream = context.Value.Fetch(resourceName))
                {
                    // A null stream means no resource has that name; both numbers go into Data
                    // under resource-defined keys so a caller can tell which pair was absent.
                    if (stream is null)
                    {
                        var ex = new ResourceException(
                            Properties.Resources
                                       .DeviceCloneResourceMissingExMsg);
                        ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                        ex.Data[Properties.Resources.InterfaceNumberDataKey] =
                            interfaceNumber;
                        throw ex;
                    }

                    DeviceCloneArchiveParseMetadata returnValue;
                    using (stream)
                    {
                        // Disposing the GZipStream also closes the stream beneath it, because
                        // leaveOpen is not passed.
                        using (Stream compressedStream =
                            new GZipStream(stream, CompressionMode.Decompress))
                        {
                            returnValue =
                                XmlFile
                                    .Deserialize<DeviceCloneArchiveParseMetadata>(
                                         compressedStream);
                        }
                    }

                    // The content must name the requested model and interface, so a resource
                    // holding metadata for another pair is rejected instead of returned.
                    if (returnValue.InterfaceNumber != interfaceNumber
                        || returnValue.ModelNumber != modelNumber)
                    {
                        throw new SerializationException();
                    }

                    return returnValue;
                }
            }
        }
    }
}
