/*
 * Copies a device's descriptive properties into an exception's Data dictionary, one key per
 * property, so the values travel with the exception. Each read goes through the base class's
 * SetEntry, so a property that throws leaves an error string under its key and the remaining
 * properties are still written.
 */
using System.ComponentModel.Composition;
using Daltetia.IO;
using System;

namespace Daltetia.Diagnostics.Providers
{
    [Export(typeof(IAppendDeviceInfoToExceptionDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class AppendDeviceInfoExceptionDataProvider
        : AppendExceptionDataProviderBase
        , IAppendDeviceInfoToExceptionDataProvider
    {
        /// <summary>
        /// Forwards the device's DeviceInfo to the overload below; a null device throws here,
        /// before anything is written.
        /// </summary>
        public void Append(IDevice device, Exception exception, string dataKeyPrefix)
        {
            Append(device.DeviceInfo, exception, dataKeyPrefix);
        }

        public void Append(IDeviceInfo deviceInfo, Exception exception, string dataKeyPrefix)
        {
            // Keys take the form prefix + "." + property name, e.g. prefix "dev" gives
            // "dev.DeviceName"; a null, empty or whitespace prefix gives bare names, and existing
            // Data entries with the same key are overwritten.
            var dataPrefix = FormatPrefix(dataKeyPrefix);
            var d = exception.Data;

            SetEntry(d, dataPrefix + "DeviceName", () => deviceInfo.DeviceName);
            SetEntry(d, dataPrefix + "Architecture", () => deviceInfo.Architecture);
            SetEntry(d, dataPrefix + "FirmwareVersion", () => deviceInfo.FirmwareVersion);
            SetEntry(d, dataPrefix + "ReportedInterfaceNo", () => deviceInfo.ReportedInterfaceNo);
            SetEntry(d, dataPrefix + "InterfaceNo", () => deviceInfo.InterfaceNo);
            SetEntry(d, dataPrefix + "ModelNo", () => deviceInfo.ModelNo);
            SetEntry(d, dataPrefix + "OemBrandId", () => deviceInfo.OemBrandId);
            SetEntry(d, dataPrefix + "OemBrandName", () => deviceInfo.OemBrandName);
            SetEntry(d, dataPrefix + "InputChannelCount", () => deviceInfo.InputChannelCount);
            SetEntry(d, dataPrefix + "OutputChannelCount", () => deviceInfo.OutputChannelCount);
            SetEntry(d, dataPrefix + "DeviceHandle", () => deviceInfo.DeviceHandle);
            SetEntry(d, dataPrefix + "IsAuthenticated", () => deviceInfo.IsAuthenticated);
            SetEntry(d, dataPrefix + "IsDanteInstalled", () => deviceInfo.IsDanteInstalled);
        }
    }
}
