using System;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Host.Infrastructure.IoC;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// Export metadata of a channel log factory: the models it serves and, from the beacon type
    /// upwards, the interface numbers it covers. The firmware version is carried as further
    /// metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class OutputChannelLogViewModelFactoryMetadataAttribute : Attribute, IOutputChannelLogViewModelsFactoryMetadata
    {
        public OutputChannelLogViewModelFactoryMetadataAttribute(int beaconType, int firmwareVersionMajor, int firmwareVersionMinor, params SupportedModelTypes[] supportedModelTypes)
        {
            if (supportedModelTypes.Length == 0) throw new ArgumentException();
            if (beaconType <= 0) throw new ArgumentException();
            SupportedModels = supportedModelTypes.Distinct().ToArray();
            MinInterfaceNo = beaconType;
            MaxInterfaceNo = int.MaxValue;
            FirmwareVersionMajor = firmwareVersionMajor;
            FirmwareVersionMinor = firmwareVersionMinor;
        }

        public SupportedModelTypes[] SupportedModels { get; }

        public int MinInterfaceNo { get; }

        public int MaxInterfaceNo { get; }

        public int DisplayOrder => 0;

        public int FirmwareVersionMajor { get; }

        public int FirmwareVersionMinor { get; }
    }
}
