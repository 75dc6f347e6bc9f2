/*
 * Export attribute that publishes a supervisor provider's name and virtual flag as composition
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
    public sealed class DeviceSupervisorProviderMetaDataAttribute : ExportAttribute, IDeviceSupervisorProviderMetaData
    {
        public string Name { get; }
        public bool IsVirtual { get; }

        public DeviceSupervisorProviderMetaDataAttribute(string name, bool isVirtual)
            : base(typeof(IDeviceSupervisorProviderMetaData))
        {
            // A null, empty or whitespace-only name throws ArgumentNullException, carrying the
            // same localized resource text that the discovery attribute uses.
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
