/*
 * Reads embedded resources from this assembly and lazily loads three lists from them: the device
 * master index, the type name list, and the types those names resolve to. Each list is built on
 * its first access and cached, so later reads return the same List instance, and TypeList builds
 * on TypeNames. Both stored indexes are gzip-compressed XML read through Fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.ComponentModel.Composition;
using Daltetia.Xml;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// Shared, so the cached lists are built once per container and seen by every importer.
    /// </summary>
    [Export(typeof(ResourcesProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ResourcesProvider
    {
        private List<InterfaceInfo> _deviceMasterList;
        public List<InterfaceInfo> DeviceMasterList
        {
            get
            {
                // Only the projected InterfaceInfo list is cached; the deserialized data items are
                // discarded after the copy.
                if (_deviceMasterList == null)
                {
                    using (Stream imrStream = Fetch("device.master.index.gz"))
                    {
                        using (Stream gzipStream = new GZipStream(imrStream, CompressionMode.Decompress))
                        {
                            List<InterfaceInfoDataItem> result = XmlFile.Deserialize<List<InterfaceInfoDataItem>>(gzipStream);
                            _deviceMasterList = result.Select(i => new InterfaceInfo
                            {
                                InterfaceNumber = i.InterfaceNumber,
                                ModelNumber = i.ModelNumber,
                                Remarks = i.Remarks
                            }).ToList();
                        }
                    }
                }
                return _deviceMasterList;
            }
        }

        private List<string> _typeNames;
        public List<string> TypeNames
        {
            get
            {
                // The cached list is returned as is, so a caller that modifies it changes what
                // every later caller sees.
                if (_typeNames != null)
                    return _typeNames;

                using (Stream resxStream = Fetch("daltetia.type.list.gz"))
                {
                    using (Stream gzipStream = new GZipStream(resxStream, CompressionMode.Decompress))
                        _typeNames = XmlFile.Deserialize<List<string>>(gzipStream);
                }
                return _typeNames;
            }
        }

        private List<Type> _typeList;
        public List<Type> TypeList
        {
            get
            {
                // Reading TypeNames here triggers its own load first if it has not run yet.
                if (_typeList != null)
                    return _typeList;

                // Names are qualified with the Daltetia.Data assembly. Names that do not resolve
                // are dropped without error, so TypeList can be shorter than TypeNames.
                _typeList = TypeNames
                    .Select(typeName => Type.GetType(typeName + ", Daltetia.Data"))
                    .Where(x => x != null).ToList();

                return _typeList;
            }
        }

        /// <summary>
        /// Returns null when no embedded resource matches. For example, "x.gz" looks up
        /// "Daltetia.Data.Providers.Resources.x.gz".
        /// </summary>
        public Stream Fetch(string resourceName)
        {
            string assemblyNamespacePath = "Daltetia.Data.Providers.Resources." + resourceName;
            return GetType().Assembly.GetManifestResourceStream(assemblyNamespacePath);
        }
    }
}
