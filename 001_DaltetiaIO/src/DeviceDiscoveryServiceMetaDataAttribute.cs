/*
 * Export attribute that publishes a discovery service's name and virtual flag as composition
 * metadata, checking the name when the attribute is constructed.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Daltetia.IO.Properties;

namespace Daltetia.IO
{
    [DebuggerStepThrough]
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeviceDiscoveryServiceMetaDataAttribute : ExportAttribute, IDeviceDiscoveryServiceMetaData
    {
        public string Name { get; }
        public bool IsVirtual { get; }

        public DeviceDiscoveryServiceMetaDataAttribute(string name, bool isVirtual)
            : base(typeof(IDeviceDiscoveryServiceMetaData))
        {
            // A null, empty or whitespace-only name throws ArgumentNullException, carrying a
            // localized resource text.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(Resources.DevDiscNamExpected);

            Name = name;
            IsVirtual = isVirtual;
        }

        /// <summary>
        /// Produces text of the form Name: X [Type: T], where T is the virtual or the physical
        /// service description resource, chosen by IsVirtual.
        /// </summary>
        public override string ToString()
        {
            return "Name: " + Name + " [Type: " + (IsVirtual ? Resources.VirtualServiceDesc : Resources.PhysicalServiceDesc) + "]";
        }
    }
}
