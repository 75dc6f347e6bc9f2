/*
 * Looks up per-model channel option lists for the UI from two gzip-compressed XML lists embedded
 * in this assembly. One list holds fall-over choices keyed by model and interface range, the other
 * holds input-type choices keyed by model only. Each list is read through FetchResource the first
 * time its fetch method is called and is then kept in an instance field, so later calls only
 * filter in memory. Both fetch methods demand exactly one matching record and raise
 * DeviceNotSupportedException otherwise, then project that record's channels into UI item types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using Daltetia.Xml;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// Provides data for use by the ui, like dynamic combobox item sources for properties of the device.
    /// </summary>
    [Export(typeof(IDeviceInputChannelEnumsProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceInputChannelEnumsProvider : IDeviceInputChannelEnumsProvider
    {
        /// <summary>
        /// Null until the first FetchFallOverEnumValues call. Because the part is NonShared, every
        /// importer gets its own instance and loads its own copy.
        /// </summary>
        private IEnumerable<DeviceInputSourceFallOverEnumValues> _fallOverItems;


        private IEnumerable<DeviceInputSourceEnumValues> _inputSourceItems;


        /// <summary>
        /// Manifest resource names passed to FetchResource; they must match the embedded names
        /// exactly, or loading throws MissingManifestResourceException.
        /// </summary>
        internal const string FallOverItemsResourceKey = "Daltetia.Data.Providers.Resources.device.input.channel.fallover.enums.gz";
        internal const string InputTypeItemsResourceKey = "Daltetia.Data.Providers.Resources.device.input.channel.type.enums.gz";


        public IEnumerable<FallOverChannelItem> FetchFallOverEnumValues(Int32 modelNumber, Int32 interfaceNo)
        {
            if (modelNumber < 1) throw new ArgumentOutOfRangeException("modelNumber");
            if (interfaceNo < 1) throw new ArgumentOutOfRangeException("interfaceNo");

            if (null == _fallOverItems)
            {
                _fallOverItems = FetchResource<DeviceInputSourceFallOverEnumValues>(FallOverItemsResourceKey);
            }

            // Interface bounds are inclusive: a record spanning 1 to 4 matches interfaceNo 1, 3 or
            // 4 but not 5. No match and overlapping records both fail the count check below.
            var matchList = _fallOverItems.Where(i => i.ModelNumber == modelNumber
                                                      && interfaceNo >= i.FromInterfaceNumber
                                                      && interfaceNo <= i.ToInterfaceNumber).ToList();

            if (1 != matchList.Count)
            {
                var ex = new DeviceNotSupportedException();
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNo;
                throw ex;
            }

            var deviceItems = matchList[0];
            if (null == deviceItems.Channels || deviceItems.Channels.Count == 0)
            {
                var ex = new DeviceNotSupportedException();
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNo;
                throw ex;
            }

            // Select is deferred, so the projection runs on each enumeration of the result and
            // builds new item objects every time.
            var ch = deviceItems.Channels.Select(c => new FallOverChannelItem
            {
                ChannelNumber = c.ChannelNumber,
                Items = c.Items.Select(i => new EnumValueItem { Key = i.Key, Value = i.Value }).ToList()
            });

            return ch;
        }


        public IEnumerable<InputSourceChannelItem> FetchInputTypeEnumValues(Int32 modelNumber)
        {
            if (modelNumber < 1) throw new ArgumentOutOfRangeException("modelNumber");

            if (null == _inputSourceItems)
            {
                _inputSourceItems = FetchResource<DeviceInputSourceEnumValues>(InputTypeItemsResourceKey);
            }

            var matchList = _inputSourceItems.Where(i => i.ModelNumber == modelNumber).ToList();
            if (1 != matchList.Count)
            {
                var ex = new DeviceNotSupportedException();
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                throw ex;
            }

            var ch = matchList[0].Channels.Select(i => new InputSourceChannelItem
            {
                ChannelNumber = i.ChannelNumber,
                Items = i.Items.Select(j => new EnumValueItem { Key = j.Key, Value = j.Value }).ToList()
            });

            return ch;
        }


        /// <summary>
        /// Opens the named embedded resource, decompresses it with GZip and deserializes a List of
        /// T from the XML; both streams are disposed when the method returns or throws.
        /// </summary>
        internal List<T> FetchResource<T>(String resourceName)
        {
            Stream zm = GetType().Assembly.GetManifestResourceStream(resourceName);
            if (null == zm)
            {
                var x = new MissingManifestResourceException();
                x.Data["resourceName"] = resourceName;
                throw x;
            }

            using (zm)
            {
                using (GZipStream gz = new GZipStream(zm, CompressionMode.Decompress))
                {
                    return XmlFile.Deserialize<List<T>>(gz);
                }
            }
        }
    }
}
