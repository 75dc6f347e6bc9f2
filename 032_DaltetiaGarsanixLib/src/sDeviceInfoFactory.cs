/*
 * Decodes a device-description blob into an sDeviceInfo. The blob holds a 16-bit protocol type and
 * device type, and when it is longer than 4 bytes, 21 more bytes of counts, first object numbers,
 * deltas, version and module flag, with 16-bit values big-endian. Problems are logged through
 * LoggingProvider rather than thrown, and fields that could not be read stay zero.
 * InputPresetOffset is never read from the blob; it ends as 0 or 17 depending on ProtocolType.
 */
using System.IO;
using System;

using Daltetia.PodConst;

namespace Daltetia.GarsanixLib
{
    public sealed  class sDeviceInfoFactory
    {
        readonly private ReverseEndianProvider _reverseEndian;
        readonly private DeviceHandleProvider _deviceHandleProvider;
        readonly private HexDumpFormatter _hexFormatter;

        public sDeviceInfoFactory()
        {
            _reverseEndian = new ReverseEndianProvider();
            _deviceHandleProvider = new DeviceHandleProvider();
            _hexFormatter = new HexDumpFormatter();
        }


        public sDeviceInfo Create(byte[] abyData)
        {
            var deviceInfo = new sDeviceInfo();
            using (Stream s = new MemoryStream())
            {
                using (BinaryReader br = new(s))
                {
                    using (BinaryWriter bw = new(s))
                    {
                        // Every field starts at zero, which is what a failed or short read leaves
                        // in place.
                        deviceInfo.DeviceType = 0;
                        deviceInfo.ProtocolType = 0;
                        deviceInfo.NumIns = 0;
                        deviceInfo.FirstInObject = 0;
                        deviceInfo.InObjectDelta = 0;
                        deviceInfo.NumOuts = 0;
                        deviceInfo.FirstOutObject = 0;
                        deviceInfo.OutObjectDelta = 0;
                        deviceInfo.NumIntermediates = 0;
                        deviceInfo.FirstIntermediateObject = 0;
                        deviceInfo.IntermediateObjectDelta = 0;
                        deviceInfo.NumDevicePresets = 0;
                        deviceInfo.FirstDevicePresetObject = 0;
                        deviceInfo.NumModulePresets = 0;
                        deviceInfo.FirstModulePresetObject = 0;
                        deviceInfo.MinPodWareVersion = 0;
                        deviceInfo.InputPresetOffset = 0;
                        deviceInfo.HasModules = 0;
                        try
                        {
                            // A null blob throws here; the exception is logged and every field
                            // stays zero.
                            bw.Write(abyData);
                            s.Seek(0, SeekOrigin.Begin);
                            deviceInfo.ProtocolType = _reverseEndian.Parse(br.ReadUInt16());
                            // An invalid protocol type is only logged, and decoding continues with
                            // that value.
                            if (!_deviceHandleProvider.ValidProtocolType(deviceInfo.ProtocolType))
                            {
                                LoggingProvider.Log(string.Format
                                (
                                  "cGarsanix.sDeviceInfo ctor: Invalid protocol type: {0}",
                                  deviceInfo.ProtocolType
                                ));
                            }
                            deviceInfo.DeviceType = _reverseEndian.Parse(br.ReadUInt16());
                            // A device type of 4000 or more is logged, along with part of the blob
                            // formatted by HexDumpFormatter, and is still kept.
                            if (deviceInfo.DeviceType >= 4000)
                            {
                                LoggingProvider.Log(string.Format
                                (
                                  "cGarsanix.sDeviceInfo: Invalid DeviceType={0}, abyData={1}",
                                  deviceInfo.DeviceType, _hexFormatter.Format(abyData, 4, 4)
                                ));
                            }
                            // A 4-byte blob carries only the two type words, so the layout fields
                            // stay zero. A blob of 5 to 24 bytes runs out partway: fields read
                            // before the EndOfStreamException keep their values and the rest stay
                            // zero.
                            if (abyData.Length > 4)
                            {
                                // Read order is fixed. Ins, outs and intermediates each have a
                                // 1-byte count, a 16-bit first object number and a 1-byte delta.
                                // Device presets and module presets each have only a count and a
                                // first object. A 16-bit MinPodWareVersion and a 1-byte HasModules
                                // come last.
                                deviceInfo.NumIns = br.ReadByte();
                                deviceInfo.FirstInObject = _reverseEndian.Parse(br.ReadUInt16());
                                deviceInfo.InObjectDelta = br.ReadByte();
                                deviceInfo.NumOuts = br.ReadByte();
                                deviceInfo.FirstOutObject = _reverseEndian.Parse(br.ReadUInt16());
                                deviceInfo.OutObjectDelta = br.ReadByte();
                                deviceInfo.NumIntermediates = br.ReadByte();
                                deviceInfo.FirstIntermediateObject = _reverseEndian.Parse(br.ReadUInt16());
                                deviceInfo.IntermediateObjectDelta = br.ReadByte();
                                deviceInfo.NumDevicePresets = br.ReadByte();
                                deviceInfo.FirstDevicePresetObject = _reverseEndian.Parse(br.ReadUInt16());
                                deviceInfo.NumModulePresets = br.ReadByte();
                                deviceInfo.FirstModulePresetObject = _reverseEndian.Parse(br.ReadUInt16());
                                deviceInfo.MinPodWareVersion = _reverseEndian.Parse(br.ReadUInt16());
                                deviceInfo.HasModules = br.ReadByte();
                            }
                            else
                            {
                                deviceInfo.NumIns = 0;
                                deviceInfo.FirstInObject = 0;
                                deviceInfo.InObjectDelta = 0;
                                deviceInfo.NumOuts = 0;
                                deviceInfo.FirstOutObject = 0;
                                deviceInfo.OutObjectDelta = 0;
                                deviceInfo.NumIntermediates = 0;
                                deviceInfo.FirstIntermediateObject = 0;
                                deviceInfo.IntermediateObjectDelta = 0;
                                deviceInfo.NumDevicePresets = 0;
                                deviceInfo.FirstDevicePresetObject = 0;
                                deviceInfo.NumModulePresets = 0;
                                deviceInfo.FirstModulePresetObject = 0;
                                deviceInfo.MinPodWareVersion = 0;
                                deviceInfo.HasModules = 0;
                            }
                        }
                        catch (Exception exception)
                        {
                            // Catches any failure in the reads above, including a blob shorter
                            // than 4 bytes.
                            LoggingProvider.Log(exception.ToString());
                        }
                        finally
                        {
                            // Runs whether or not decoding failed: the offset is reset, then
                            // SetProperties sets 17 when the layout field of ProtocolType is 1.
                            // For example, the blob {0x04, 0x00, 0x00, 0x0A} gives ProtocolType
                            // 0x0400, DeviceType 10, all counts zero and InputPresetOffset 17.
                            deviceInfo.InputPresetOffset = 0;
                            deviceInfo.SetProperties();
                            bw.Flush();
                        }
                    }
                }
            }
            // sDeviceInfo is a struct, so the caller receives a copy.
            return deviceInfo;
        }
    }
}
