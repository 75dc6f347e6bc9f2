/*
 * Loads the gzip-compressed, XML-serialized sync request stored as an embedded resource for a
 * device model and interface, and turns it into read-only layer-zero sync info. Fetch names the
 * resource, reads it through the shared ResourcesProvider, checks that the decoded model and
 * interface numbers match the request, then copies each layer member and periodic assignment into
 * the nested result types.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using Daltetia.Xml;
using Daltetia.Data.Providers.Properties;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// Shared, so one instance serves every importer; its only state is the injected resource
    /// provider.
    /// </summary>
    [Export(typeof(IDeviceSyncInfoFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PhysicalDeviceSyncRequestsFactory : IDeviceSyncInfoFactory
    {
        private readonly ResourcesProvider _resources;

        [ImportingConstructor]
        public PhysicalDeviceSyncRequestsFactory(ResourcesProvider resources)
        {
            _resources = resources;
        }

        public IDeviceLayerSyncInfo Fetch(int modelNumber, int interfaceNumber)
        {
            // For model 12 and interface 3 this is "device.sync.12.3.gz"; ResourcesProvider adds
            // the namespace prefix.
            string resourceName = $"device.sync.{modelNumber}.{interfaceNumber}.gz";
            Stream resx = _resources.Fetch(resourceName);

            // A missing resource surfaces as a ResourceException with both requested numbers in
            // its Data dictionary, rather than as null.
            if (resx == null)
            {
                ResourceException ex = new ResourceException(Resources.DeviceSyncRequestsResourceMissingExMsg);
                ex.Data[Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Resources.InterfaceNumberDataKey] = interfaceNumber;
                throw ex;
            }

            DeviceSyncRequest result;
            // Disposing the GZipStream also disposes resx by default; the outer using covers the
            // source stream either way.
            using (resx)
            {
                using (Stream srz = new GZipStream(resx, CompressionMode.Decompress))
                {
                    result = XmlFile.Deserialize<DeviceSyncRequest>(srz);
                }
            }

            // Rejects a resource whose header names another device, so a misnamed file cannot be
            // returned as the wrong device's info.
            if (result.DeviceInterfaceNumber != interfaceNumber ||
                result.DeviceModelNumber != modelNumber)
                throw new SerializationException();

            // Copies into assembly-internal types with internal setters, so callers get read-only
            // lists they cannot alter through the interfaces.
            Result r = new Result
            {
                Description = string.Format(Resources.DeviceLayerSyncInfoDescFormat, modelNumber, interfaceNumber),
                LayerMembers = result.LayerMembers.Select(i => new LayerZeroMemberInfo
                {
                    MethodNumber = i.MethodNumber,
                    ObjectNumber = i.ObjectNumber
                }).ToList().AsReadOnly(),
                Periodics = result.Periodics.Select(i => new PeriodicAssignmentLayer0
                {
                    MethodDataType = i.MethodDataType,
                    ObjectNumber = i.ObjectNumber,
                    MethodNumber = i.MethodNumber,
                    Period = i.Period
                }).ToList().AsReadOnly()
            };

            return r;
        }

        [DebuggerDisplay("Layer 0, {Description,nq}, {LayerMembers.Count,nq} item(s) {Periodics,nq} periodic(s)")]
        internal sealed class Result : IDeviceLayerSyncInfo
        {
            public string Description { get; internal set; }
            public System.Collections.Generic.IReadOnlyList<ILayerMemberInfo> LayerMembers { get; internal set; }
            public System.Collections.Generic.IReadOnlyList<IPeriodicAssignment> Periodics { get; internal set; }
        }

        [DebuggerDisplay("(Obj, Meth): ({ObjectNumber,nq}, {MethodNumber,nq}), Layer 0, Period: {Period,nq}ms  Type No: {MethodDataType,nq}")]
        internal sealed class PeriodicAssignmentLayer0 : IPeriodicAssignment
        {
            public uint ObjectNumber { get; internal set; }
            public uint MethodNumber { get; internal set; }
            public uint Period { get; internal set; }
            public uint MethodDataType { get; internal set; }
        }

        [DebuggerDisplay("(Obj,Meth): ({ObjectNumber,nq}, {MethodNumber,nq}) Layer 0")]
        internal sealed class LayerZeroMemberInfo : ILayerMemberInfo
        {
            public uint ObjectNumber { get; internal set; }
            public uint MethodNumber { get; internal set; }
        }
    }
}
