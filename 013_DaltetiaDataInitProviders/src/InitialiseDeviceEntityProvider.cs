/*
 * Applies stored initial values to a device's entities. It loads the gzipped XML resource named
 * after the model and interface numbers and checks that the document's own numbers match them. It
 * then passes each scalar or binary value to the inbound binding of the entity with the same
 * object and method number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using Daltetia.Xml;

namespace Daltetia.Data.Init.Providers
{
    [Export(typeof(IInitialiseDeviceEntityProvider))]
    [PartCreationPolicy(CreationPolicy.Any)]
    internal sealed class InitialiseDeviceEntityProvider : IInitialiseDeviceEntityProvider
    {
        public void Parse(int modelNumber, int interfaceNumber, IEnumerable<EntityBase> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            if (modelNumber < 1)
            {
                throw new ArgumentException("modelNumber");
            }

            if (interfaceNumber < 1)
            {
                throw new ArgumentException("interfaceNumber");
            }

            var list = entities.ToList();
            // Empty input returns before the resource is looked up, so a missing resource is not
            // reported in that case.
            if (!list.Any())
            {
                return;
            }

            // For example, model 3 with interface 2 gives device.initial.values.3.2.gz, looked up
            // under this namespace plus Resources.
            var resourceKey = string.Format("device.initial.values.{0}.{1}.gz", modelNumber, interfaceNumber);

            var stream = Fetch(resourceKey);
            if (stream == null)
            {
                var ex = new ResourceException(Properties.Resources.DeviceInitialValuesResourceMissingExMsg);
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                throw ex;
            }

            DeviceInitialValues iv;
            using (stream)
            {
                using (var gzStream = new GZipStream(stream, CompressionMode.Decompress))
                {
                    iv = XmlFile.Deserialize<DeviceInitialValues>(gzStream);
                }
            }

            // Rejects a resource whose contents belong to another device; both numbers in the file
            // must equal the requested ones.
            if (iv.InterfaceNumber != interfaceNumber || iv.ModelNumber != modelNumber)
            {
                throw new SerializationException();
            }

            // Joined as in the layer provider: only matching pairs run, all pairs are gathered
            // before the first Parse call, and a binding of the wrong interface throws
            // InvalidCastException.
            iv.Scalars.Join(list, s => new { ObjectNumber = s.ObjectNumber, MethodNumber = s.MethodNumber }, e => new { ObjectNumber = e.ObjectNumber, MethodNumber = e.MethodNumber }, (s, e) => new
            {
                init = new Action(() => ((IInboundScalarBinding)e.InboundBinding).Parse(new GarsanixScalarMessageEventArgs { Payload = s.Value })),
            }).ToList().ForEach(x => x.init());

            iv.Binaries.Join(list, s => new { ObjectNumber = s.ObjectNumber, MethodNumber = s.MethodNumber }, e => new { ObjectNumber = e.ObjectNumber, MethodNumber = e.MethodNumber }, (s, e) => new
            {
                init = new Action(() => ((IInboundBlobBinding)e.InboundBinding).Parse(new GarsanixBinaryMessageEventArgs { Payload = s.Value, NumBytes = (short)s.Value.Length })),
            }).ToList().ForEach(x => x.init());
        }

        internal Stream Fetch(string resourceName)
        {
            var name = typeof(InitialiseDeviceEntityProvider).Namespace + ".Resources." + resourceName;
            return GetType().Assembly.GetManifestResourceStream(name);
        }
    }
}
