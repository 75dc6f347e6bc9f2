/*
 * MEF export attribute that exports a class under the IDeviceDiscoveryServiceMetaData contract and
 * publishes a name and a virtual flag as metadata. The name is checked once, at construction.
 * ToString renders both values for display.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace Daltetia.IO
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    [DebuggerStepThrough]
    public sealed class DeviceDiscoveryServiceMetaDataAttribute : ExportAttribute, IDeviceDiscoveryServiceMetaData
    {     
        public string Name { get; }
        public bool IsVirtual { get; }
        public DeviceDiscoveryServiceMetaDataAttribute(string name, bool isVirtual) : base(typeof(IDeviceDiscoveryServiceMetaData))
        {
            // Null, empty and whitespace-only names all throw, so Name is never blank once the
            // attribute exists.
            if (string.IsNullOrWhiteSpace(name)) 
                throw new ArgumentNullException(Properties.Resources.DevDiscNamExpected);

            Name = name;
            IsVirtual = isVirtual;
        }
        public override string ToString()
        {
            // Yields "Name: X [Type: ...]", where the type text is the virtual or physical
            // description taken from resources.
            return "Name: " + Name + " [Type: " + (IsVirtual ? Properties.Resources.VirtualServiceDesc : Properties.Resources.PhysicalServiceDesc) + "]";
        }

    }
}
