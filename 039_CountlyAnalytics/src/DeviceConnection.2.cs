/*
 * Builds Countly events that describe audio devices and their settings, and sends them on
 * background tasks. Real devices are described from IDevice.DeviceInfo and their connection.
 * Virtual devices are described from the model details passed in. The usage-stats method walks the
 * device layout for stereo links, input route sources and fallover settings. It turns each numeric
 * value into a readable name through private enums before recording one DeviceStatistics event.
 * DeviceErrorLogger reuses CreateDeviceSegmentation, which is why that method is internal.
 */
using CountlySDK;
using CountlySDK.CountlyCommon;
using Daltetia.Data;
using Daltetia.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace CountlyAnalytics
{
    public sealed class DeviceConnection
    {
        /// <summary>
        /// The numeric RouteSelect value is cast to this type: 0 None, 1 Analogue, 2 Aes3, 3 Dante.
        /// The member order must therefore match the device's encoding, and a value with no member
        /// prints as its number.
        /// </summary>
        enum DeviceConnectionTypes
        {
            None,
            Analogue,
            Aes3,
            Dante
        }

        /// <summary>
        /// Values 0, 1 and 2 map to Auto, Delayed and Latch when a RouteInputFalloverSpeed is
        /// formatted.
        /// </summary>
        enum FalloverSpeed
        {
            Auto,
            Delayed,
            Latch
        }
        enum FalloverStyle
        {
            Audio,
            Dante
        }

        /// <summary>
        /// The event name is the enum member name, such as "DeviceConnected". A null device gives
        /// an empty segmentation rather than an error.
        /// </summary>
        public static void RecordConnection(CountlyConnectionEvent eventType, IDevice device)
        {
            //kick off this potentially long running task then move on, there's no need to await
            Task.Run(() =>
            {
                try
                {
                    var segmentation = CreateDeviceSegmentation(device);

                    CountlyBase.RecordEvent(eventType.ToString(), 1, segmentation);
                }
                catch
                {
                    //don't throw exceptions when trying to log crash data
                }
            });
        }

        /// <summary>
        /// Uses the constant Keys.VirtualDeviceAdded as the event name, and the passed details as
        /// the segmentation.
        /// </summary>
        public static void VirtualDeviceAdded(string modelName, int modelNumber, int interfaceNo, bool isDanteInstalled)
        {
            //kick off this potentially long running task then move on, there's no need to await
            Task.Run(() =>
            {
                try
                {
                    var segmentation = CreateVirtualDeviceSegmentation(modelName, modelNumber, interfaceNo, isDanteInstalled);

                    CountlyBase.RecordEvent(Keys.VirtualDeviceAdded, 1, segmentation);
                }
                catch
                {
                    //don't throw exceptions when trying to log crash data
                }
            });
        }

        /// <summary>
        /// Runs on a StartNew task with no catch around it. An exception from the layout walk
        /// therefore ends the task before anything is recorded.
        /// </summary>
        public static void LogDeviceUsageStats(IDevice device, Blackbox blackBoxData)
        {
            Task.Factory.StartNew(() =>
            {
                // Black-box bytes are logged only when the first four bytes, read as an Int32, are
                // non-zero. They are then sent through AppLogger as Base64 text.
                if (blackBoxData?.Value != null && BitConverter.ToInt32(blackBoxData.Value, 0) != 0)
                {
                    AppLogger.Log(Keys.BlackBoxData, Convert.ToBase64String(blackBoxData.Value));
                }

                Segmentation segmentation = new Segmentation();

                // Only links whose Value is 1 are reported. Each one adds an entry under the same
                // "StereoLinkingInUse" key, identified by its object and method numbers.
                IEnumerable<StereoLink> stereoLinks = device.Layout.AllEntities.OfType<StereoLink>();
                foreach (StereoLink stereoLink in stereoLinks)
                {
                    if (stereoLink.Value == 1)
                    {
                        segmentation.Add("StereoLinkingInUse", $"ObjectNumber: {stereoLink.ObjectNumber}, MethodNumber: {stereoLink.MethodNumber}");
                    }
                }

                IReadOnlyList<IPhysicalInputChannelModel> physicalInputs = device.Layout.PhysicalInputChannels;

                foreach (IPhysicalInputChannelModel physicalInput in physicalInputs)
                {
                    // SingleOrDefault gives null when a channel has no RouteSelect, and that
                    // channel is then skipped. It throws if a channel holds more than one.
                    var inputSource = physicalInput.Values.OfType<RouteSelect>().SingleOrDefault();

                    if(inputSource != null)
                    {
                        segmentation.Add("RouteSource", $"Route Source:{(DeviceConnectionTypes)inputSource.Value}, ObjectNumber: {inputSource.ObjectNumber}, MethodNumber: {inputSource.MethodNumber}");
                    }
                }

                List<RouteInputFalloverSpeed> falloverSpeeds = device.Layout.AllEntities.OfType<RouteInputFalloverSpeed>().ToList();

                foreach (var falloverSpeed in falloverSpeeds)
                {
                    if (falloverSpeed != null)
                    {
                        // Values below 3 are shown by enum name; others print as their number. For
                        // example, 1 gives "Delayed" and 7 gives "7".
                        string falloverSpeedString = falloverSpeed.Value < 3 ? ((FalloverSpeed)falloverSpeed.Value).ToString() : falloverSpeed.Value.ToString();
                        segmentation.Add("FalloverSpeed", $"Fallover Speed:{falloverSpeedString}, ObjectNumber: {falloverSpeed.ObjectNumber}, MethodNumber: {falloverSpeed.MethodNumber}");
                    }
                }

                List<RouteInputFalloverStyle> falloverStyles = device.Layout.AllEntities.OfType<RouteInputFalloverStyle>().ToList();

                foreach (var falloverStyle in falloverStyles)
                {
                    if (falloverStyle != null)
                    {
                        string falloverStyleString = falloverStyle.Value < 3 ? ((FalloverStyle)falloverStyle.Value).ToString() : falloverStyle.Value.ToString();
                        segmentation.Add("FalloverStyle", $"Route Source:{falloverStyleString}, ObjectNumber: {falloverStyle.ObjectNumber}, MethodNumber: {falloverStyle.MethodNumber}");
                    }
                }

                CountlyBase.RecordEvent(Keys.DeviceStatistics, 1, segmentation);
            });
        }

        public static void VirtualDeviceRemoved(IDeviceInfo deviceInfo)
        {
            var segmentation = CreateVirtualDeviceSegmentation(deviceInfo.OemModelName, deviceInfo.ModelNo, deviceInfo.InterfaceNo, deviceInfo.IsDanteInstalled);
        }

        /// <summary>
        /// Returns an empty Segmentation when the device or its DeviceInfo is null, so callers can
        /// always record the event. The MAC address is added only for TCP/IP connections.
        /// </summary>
        internal static Segmentation CreateDeviceSegmentation(IDevice device)
        {
            var segmentation = new Segmentation();

            var info = device?.DeviceInfo;

            if (info != null)
            {
                segmentation.Add("ModelNo", info.ModelNo.ToString());
                segmentation.Add("ModelName", info.OemModelName);
                segmentation.Add("OemBrand", info.OemBrandName);
                segmentation.Add("OemBrandId", info.OemBrandId);
                // The handle is widened to long, byte-swapped on a little-endian host, written as
                // hex with at least four digits, and stripped of '0' characters at both ends. For
                // example, 0x1234 becomes 0x3412000000000000, then "3412000000000000", then
                // "3412".
                segmentation.Add("DeviceHandle", IPAddress.HostToNetworkOrder((long)info.DeviceHandle).ToString("X4").Trim(new char[] { '0' }));
                segmentation.Add("FirmwareVersion", info.FirmwareVersion.ToString());
                segmentation.Add("DanteInstalled", info.IsDanteInstalled ? "Dante card installed" : "No dante card found");
                // Casting the model number gives the matching SupportedModelTypes name. A number
                // with no matching member is written in decimal instead.
                segmentation.Add("Model", ((SupportedModelTypes)info.ModelNo).ToString());
                segmentation.Add("IsAuthenticated","Device is" + (info.IsAuthenticated ? "" : " not") + " authenticated");

                if (device.Connection is ITcpipConnection tcpipConnection)
                {
                    segmentation.Add("MacAddress", tcpipConnection.MacAddress);
                }

            }
            return segmentation;
        }

        private static Segmentation CreateVirtualDeviceSegmentation(string modelName, int modelNumber, int interfaceNo, bool isDanteInstalled)
        {
            var segmentation = new Segmentation();

            segmentation.Add("ModelNo", modelNumber.ToString());
            segmentation.Add("ModelName", modelName);
            segmentation.Add("DanteInstalled", isDanteInstalled ? "Dante card installed" : "No dante card found");
            segmentation.Add("Model", ((SupportedModelTypes)modelNumber).ToString());
            segmentation.Add("InterfaceNumber", interfaceNo.ToString());

            return segmentation;
        }

        /// <summary>
        /// Used only to turn a numeric model number into a readable name for the "Model" field.
        /// </summary>
        enum SupportedModelTypes : int
        {
            Asc48 = 0xABA,
            Stamp44M = 0xC33,
            Stamp44CF = 0xE3C,
            Stamp44C = 0xD6D,
            Stamp44MF = 0xDD8,
            MAStamp44MF_IK42 = 0xDC0,
            MAStamp44MF_IK41 = 0xF7F,
            Stamp88C = 0xC34,
            Stamp48M = 0xC51,
            Stamp48MII = 0xDDC,
            MAStamp48MII = 0xDC1,
            MAAsc48MII = 0xDC2,
            Stamp88CII = 0xE68,
            Asc48MII = 0xEA4,
            WhiteChip = 0xE8B,
            NSC24 = 0xFAA,
            NSC46 = 0xFAE,
            NSC48 = 0xFB2,
            Stamp48MIIFIRDemo = 9999
        }
    }
}
