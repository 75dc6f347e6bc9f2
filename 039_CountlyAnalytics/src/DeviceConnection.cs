/*
 * Turns device information and device settings into Countly events. RecordConnection and
 * DeviceErrorLogger use CreateDeviceSegmentation to describe a connected device. The
 * virtual-device methods build a smaller segmentation from plain arguments. LogDeviceUsageStats
 * scans the device layout for stereo links, route selections and fallover settings. Recording
 * methods run off the calling thread and swallow exceptions, and the private enums turn raw
 * numbers into readable names through casts and ToString.
 */
using System.Linq;
using System.Net;
using CountlySDK;
using CountlySDK.CountlyCommon;
using Daltetia.Data;
using System.Threading.Tasks;
using System;
using Daltetia.IO;

namespace CountlyAnalytics
{
    public sealed class DeviceConnection
    {
        /// <summary>
        /// The event name is the enum member's name, and a null device yields an event with empty
        /// segmentation.
        /// </summary>
        public static void RecordConnection(CountlyConnectionEvent eventType, IDevice device)
        {
            Task.Run(() =>
            {
                try
                {
                    var segmentation = CreateDeviceSegmentation(device);
                    CountlyBase.RecordEvent(eventType.ToString(), 1, segmentation);
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }

        public static void VirtualDeviceAdded(string modelName, int modelNumber, int interfaceNo, bool isDanteInstalled)
        {
            Task.Run(() =>
            {
                try
                {
                    var segmentation = CreateVirtualDeviceSegmentation(modelName, modelNumber, interfaceNo, isDanteInstalled);
                    CountlyBase.RecordEvent("VirtualDeviceAdded", 1, segmentation);
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }

        public static void LogDeviceUsageStats(IDevice device, Blackbox blackBoxData)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    // The whole buffer is sent as Base64 through AppLogger only when it holds at
                    // least four bytes and the first 32-bit value, read in machine byte order, is
                    // nonzero. A buffer shorter than four bytes throws here, so no statistics
                    // event is recorded.
                    if (blackBoxData != null && (blackBoxData?.Value != null && BitConverter.ToInt32(blackBoxData.Value, 0) != 0))
                    {
                        AppLogger.Log("BlackBoxData", Convert.ToBase64String(blackBoxData.Value));
                    }

                    var segmentation = new Segmentation();
                    // Each stereo link whose value is 1 adds a StereoLinkingInUse entry naming its
                    // object and method numbers.
                    var stereoLinks = device.Layout.AllEntities.OfType<StereoLink>();
                    foreach (var stereoLink in stereoLinks)
                    {
                        if (stereoLink.Value == 1)
                        {
                            segmentation.Add("StereoLinkingInUse", $"ObjectNumber: {stereoLink.ObjectNumber}, MethodNumber: {stereoLink.MethodNumber}");
                        }
                    }

                    var physicalInputChannels = device.Layout.PhysicalInputChannels;
                    foreach (var physicalInputChanel in physicalInputChannels)
                    {
                        // SingleOrDefault gives null for a channel without a RouteSelect and
                        // throws for a channel with several, which the outer catch turns into no
                        // event at all.
                        var routeSelect = physicalInputChanel.Values.OfType<RouteSelect>().SingleOrDefault();
                        // This property pattern only tests for a non-null object; var _ matches
                        // any value.
                        if (routeSelect is { Value: var _ })
                        {
                            // The cast prints known values by name, for example 3 as Dante.
                            segmentation.Add("RouteSource", $"Route Source:{(DeviceConnectionTypes)routeSelect.Value}, ObjectNumber: {routeSelect.ObjectNumber}, MethodNumber: {routeSelect.MethodNumber}");
                        }
                    }

                    var falloverSpeeds = device.Layout.AllEntities.OfType<RouteInputFalloverSpeed>().ToList();
                    foreach (var falloverSpeed in falloverSpeeds)
                    {
                        if (falloverSpeed is { Value : var _ })
                        {
                            // Values below 3 print through the enum cast, for example 2 as Latch;
                            // 3 and above print as the plain number.
                            var falloverSpeedValue = falloverSpeed.Value < 3 ? ((FalloverSpeed)falloverSpeed.Value).ToString() : falloverSpeed.Value.ToString();
                            segmentation.Add("FalloverSpeed", $"Fallover Speed:{falloverSpeedValue}, ObjectNumber: {falloverSpeed.ObjectNumber}, MethodNumber: {falloverSpeed.MethodNumber}");
                        }
                    }

                    var falloverStyles = device.Layout.AllEntities.OfType<RouteInputFalloverStyle>().ToList();
                    foreach (var falloverStyle in falloverStyles)
                    {
                        if (falloverStyle is { Value: var _ })
                        {
                            // Uses the same below-3 rule as the speed, so 1 prints as Dante.
                            var falloverStyleValue = falloverStyle.Value < 3 ? ((FalloverStyle)falloverStyle.Value).ToString() : falloverStyle.Value.ToString();
                            segmentation.Add("FalloverStyle", $"Route Source:{falloverStyleValue}, ObjectNumber: {falloverStyle.ObjectNumber}, MethodNumber: {falloverStyle.MethodNumber}");
                        }
                    }

                    CountlyBase.RecordEvent("DeviceStatistics", 1, segmentation);
                }
                catch (Exception)
                {
                }
            });
        }

        public static void VirtualDeviceRemoved(IDeviceInfo deviceInfo)
        {
            var segmentation = CreateVirtualDeviceSegmentation(deviceInfo.OemModelName, deviceInfo.ModelNo, deviceInfo.InterfaceNo, deviceInfo.IsDanteInstalled);
        }

        /// <summary>
        /// Internal so DeviceErrorLogger can reuse it; a null device or DeviceInfo returns an empty
        /// segmentation.
        /// </summary>
        internal static Segmentation CreateDeviceSegmentation(IDevice device)
        {
            var segmentation = new Segmentation();
            var deviceInfo = device?.DeviceInfo;
            if (deviceInfo != null)
            {
                segmentation.Add("ModelNo", deviceInfo.ModelNo.ToString());
                segmentation.Add("ModelName", deviceInfo.OemModelName);
                segmentation.Add("OemBrand", deviceInfo.OemBrandName);
                segmentation.Add("OemBrandId", deviceInfo.OemBrandId);
                // On a little-endian host this byte-swaps the handle as a 64-bit value, formats it
                // as hex and trims zeros from both ends. Handle 0x12 becomes 1200000000000000,
                // then 12.
                string deviceHandle =
                    IPAddress.HostToNetworkOrder((long)deviceInfo.DeviceHandle).ToString("X4")
                             .Trim(new[] { '0' });
                segmentation.Add("DeviceHandle", deviceHandle);
                segmentation.Add("FirmwareVersion", deviceInfo.FirmwareVersion.ToString());
                segmentation.Add("DanteInstalled", deviceInfo.IsDanteInstalled ? "Dante card installed" : "No dante card found");
                // Known model numbers print by name, for example 3123 as Stamp44M; any other
                // number prints as its digits.
                var supportedModelType = ((SupportedModelTypes)deviceInfo.ModelNo).ToString();
                segmentation.Add("Model", supportedModelType);
                // Yields "Device is authenticated" or "Device is not authenticated".
                segmentation.Add("IsAuthenticated", "Device is" + (deviceInfo.IsAuthenticated ? "" : " not") + " authenticated");
                // Only connections implementing ITcpipConnection add MacAddress.
                if (device.Connection is ITcpipConnection connection)
                {
                    segmentation.Add("MacAddress", connection.MacAddress);
                }
            }

            return segmentation;
        }

        /// <summary>
        /// Shares the ModelNo, ModelName, DanteInstalled and Model keys with
        /// CreateDeviceSegmentation and adds InterfaceNumber, so real and virtual device events can
        /// be compared key by key.
        /// </summary>
        private static Segmentation CreateVirtualDeviceSegmentation(string modelName, int modelNumber, int interfaceNo, bool isDanteInstalled)
        {
            var segmentation = new Segmentation();
            segmentation.Add("ModelNo", modelNumber.ToString());
            segmentation.Add("ModelName", modelName);

            segmentation.Add("DanteInstalled", isDanteInstalled ? "Dante card installed" : "No dante card found");
            var supportedModelType = ((SupportedModelTypes)modelNumber).ToString();
            segmentation.Add("Model", supportedModelType);
            segmentation.Add("InterfaceNumber", interfaceNo.ToString());
            return segmentation;
        }

        /// <summary>
        /// Members are matched by value, not by order.
        /// </summary>
        private enum SupportedModelTypes
        {
            Asc48 = 2746,
            Stamp44M = 3123,
            Stamp44CF = 3644,
            Stamp44C = 3437,
            Stamp44MF = 3544,
            MAStamp44MF_IK42 = 3520,
            MAStamp44MF_IK41 = 3967,
            Stamp88C = 3124,
            Stamp48M = 3153,
            Stamp48MII = 3548,
            MAStamp48MII = 3521,
            MAAsc48MII = 3522,
            Stamp88CII = 3688,
            Asc48MII = 3748,
            WhiteChip = 3723,
            NSC24 = 4010,
            NSC46 = 4014,
            NSC48 = 4018,
            Stamp48MIIFIRDemo = 9999,
        }

        private enum FalloverStyle
        {
            Audio,
            Dante
        }

        /// <summary>
        /// Members take the values 0 to 2 in declaration order, which the below-3 check relies on.
        /// </summary>
        private enum FalloverSpeed
        {
            Auto,
            Delayed,
            Latch
        }

        private enum DeviceConnectionTypes
        {
            None = 0,
            Analogue = 1,
            Aes3 = 2,
            Dante = 3
        }
    }
}
