/*
 * Turns a log entry into a crash report. Log gathers the entry's object and method numbers and its
 * runtime type name. When the entry's device is an IDevice, it also gathers that device's
 * firmware, model, OEM brand, name and handle, using "Unknown" for any that are missing. It then
 * passes these values to CrashLogger together with a NullReferenceException.
 */
using Daltetia.IO;
using System.Collections.Generic;
using Dl = Daltetia.Device.Features.Module.Properties.Resources;
using System.ComponentModel.Composition;
using System;
using Daltetia.Data;
using CountlyAnalytics;

namespace Daltetia.Device.Features.Module.Providers
{
    /// <summary>
    /// NonShared creation gives each import its own instance.
    /// </summary>
    [Export, PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    internal sealed class NullDeviceLogDataLoggerProvider
    {
        private const string UnknownValue = "Unknown";
        public void Log(EntityBase logItem)
        {
            // The "as" cast yields null when Device is not an IDevice, so every device field below
            // then falls back to UnknownValue.
            var device = logItem.Device as IDevice;
            IDeviceInfo deviceInfo = device?.DeviceInfo;
            var crashDataParameters = new Dictionary<string, string>
                {
                    { Dl.NullLogDetectedObjNo,      logItem.ObjectNumber.ToString() },
                    { Dl.NullLogDetectedMethodNo,   logItem.MethodNumber.ToString() },
                    { Dl.NullLogDetectedTypeName,   logItem.GetType().Name },
                    { Dl.NullLogDetectedFirmware,   (deviceInfo?.FirmwareVersion.ToString() ?? UnknownValue) },
                    { Dl.NullLogDetectedModelNo,    (deviceInfo?.ModelNo.ToString() ?? UnknownValue) },
                    { Dl.NullLogDetectedOem,        (deviceInfo?.OemBrandId ?? UnknownValue) },
                    { Dl.NullLogDetectedDeviceName, (deviceInfo?.DeviceName ?? UnknownValue) },
                    { Dl.NullLogDetectedDeviceHandle, (deviceInfo?.DeviceHandle.ToString() ?? UnknownValue) },
                };
            // The exception is only created, never thrown; it carries the message to CrashLogger
            // alongside the parameters.
            var ex = new NullReferenceException(Dl.NullLogDetectedMsg);
            CrashLogger.LogException(ex, crashDataParameters);
        }
    }
}
