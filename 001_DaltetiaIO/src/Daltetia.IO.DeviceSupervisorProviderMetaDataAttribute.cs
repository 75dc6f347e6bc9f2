/*
 * MEF export attribute that exports under the IDeviceSupervisorProviderMetaData contract. It
 * carries a required name and a virtual flag as metadata and mirrors the discovery service
 * attribute in its validation and display.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Daltetia.IO.Properties;

namespace Daltetia.IO
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    [DebuggerStepThrough]
    public sealed class DeviceSupervisorProviderMetaDataAttribute : ExportAttribute, IDeviceSupervisorProviderMetaData
    {     
        public string Name { get; }
        public bool IsVirtual { get; }

        public DeviceSupervisorProviderMetaDataAttribute(string name, bool isVirtual) : base(typeof(IDeviceSupervisorProviderMetaData))
        {
            // Rejects null, empty and whitespace-only names at construction, so every instance has
            // a non-blank Name.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(Resources.DevDiscNamExpected);

            Name = name;
            IsVirtual = isVirtual;
        }
        public override string ToString()
        {
            // Formats as "Name: X [Type: ...]", with the virtual or physical wording read from
            // resources.
            return "Name: " + Name + " [Type: " + (IsVirtual ? Resources.VirtualServiceDesc : Resources.PhysicalServiceDesc) + "]";
        }

    }
}
