/*
 * Loads factory-setting archive parse metadata for one model and interface pair from a
 * gzip-compressed XML resource. Fetch names the resource from both numbers and obtains a
 * ResourcesProvider from the export factory only for the call. It then inflates the stream,
 * deserializes it with XmlFile and requires the result to carry the same two numbers. If no
 * resource has that name, it throws ResourceException with the model and interface in Data. If the
 * content names another pair, it throws SerializationException. The part is a shared export that
 * holds only the factory, so one instance can serve every importer.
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
    ///     <see cref="DeviceFactorySettingArchiveParseMetadata" />
    ///     .
    /// </summary>
    [Export(typeof(IDeviceFactorySettingsArchiveParseMetadataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceFactorySettingsArchiveParseMetadataXmlProvider :
        IDeviceFactorySettingsArchiveParseMetadataProvider
    {
        /// <summary>
        ///     Backing field.
        /// </summary>
        private readonly ExportFactory<ResourcesProvider> _resourcesFactory;

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="DeviceFactorySettingsArchiveParseMetadataXmlProvider" />
        ///     class.
        /// </summary>
        /// ###
        /// <param name="resources">
        ///     Backing field.
        /// </param>
        [ImportingConstructor]
        public DeviceFactorySettingsArchiveParseMetadataXmlProvider(
            ExportFactory<ResourcesProvider> resources)
        {
            _resourcesFactory = resources;
        }

        /// <summary>
        ///     Fetches and deserializes an instance of type
        ///     <see cref="DeviceFactorySettingArchiveParseMetadata" />
        ///     .
        /// </summary>
        /// ###
        /// <param name="modelNumber">Model number.</param>
        /// <param name="interfaceNumber">Interface number.</param>
        /// ###
        /// <exception cref="ResourceException">Failed to fetch.</exception>
        /// <exception cref="SerializationException">Invalid settings.</exception>
        /// ###
        /// <returns>
        ///     Instance of type
        ///     <see cref="DeviceFactorySettingArchiveParseMetadata" />
        ///     .
        /// </returns>
        public DeviceFactorySettingArchiveParseMetadata Fetch(
            int modelNumber, int interfaceNumber)
        {
            // Example: model 12 and interface 3 give
            // "device.factory.setting.archive.parse.metadata.12.3.gz"; note the singular "setting"
            // in this prefix.
            var resourceName =
                $"device.factory.setting.archive.parse.metadata.{modelNumber}.{interfaceNumber}.gz";
            // A new ResourcesProvider is created per call and released when this block exits, so
            // none is held between calls.
            using (ExportLifetimeContext<ResourcesProvider> context =
                _resourcesFactory.CreateExport())
            {
                using (Stream stream = context.Value.Fetch(resourceName))
                {
                    // Null here means no resource exists under that name; the two numbers are
                    // stored in Data so the failure can be traced to its model and interface.
                    if (stream is null)
                    {
                        var ex = new ResourceException(
                            Properties.Resources
                                       .FactorySettingsMembersResourceMissingExMsg);
                        ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                        ex.Data[Properties.Resources.InterfaceNumberDataKey] =
                            interfaceNumber;
                        throw ex;
                    }

                    DeviceFactorySettingArchiveParseMetadata returnValue;
                    using (stream)
                    {
                        // The GZipStream owns the resource stream once built, because leaveOpen is
                        // not set, so disposing it closes both.
                        using (Stream compressedStream =
                            new GZipStream(stream, CompressionMode.Decompress))
                        {
                            returnValue =
                                XmlFile
                                    .Deserialize<DeviceFactorySettingArchiveParseMetadata>(
                                         compressedStream);
                        }
                    }

                    // This guards against a resource whose content describes a different model or
                    // interface than its name; such content is not returned.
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
