/*
 * Copies the fields of an IDeviceInfo into a new DebugDeviceInfo, turning the architecture into
 * its enum name. Each import gets its own converter instance.
 */
using System.ComponentModel.Composition;
using Daltetia.Dbug;

namespace Daltetia.IO.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceInfoToDebugDeviceInfoConverter
    {
        /// <summary>
        /// A null argument throws NullReferenceException on the first property read. The result
        /// shares nothing with the source except the string references it copies.
        /// </summary>
        public DebugDeviceInfo Parse(IDeviceInfo d)
        {
            var info = new DebugDeviceInfo
            {
                Architecture = d.Architecture.ToString(),
                DeviceHandle = d.DeviceHandle,
                DeviceName = d.DeviceName,
                FirmwareVersion = d.FirmwareVersion,
                InputChannelCount = d.InputChannelCount,
                InterfaceNo = d.InterfaceNo,
                IsAuthenticated = d.IsAuthenticated,
                IsDanteInstalled = d.IsDanteInstalled,
                ModelNo = d.ModelNo,
                OemBrandId = d.OemBrandId,
                OemBrandName = d.OemBrandName,
                OemModelName = d.OemModelName,
                OutputChannelCount = d.OutputChannelCount
            };
            return info;
        }
    }
}
