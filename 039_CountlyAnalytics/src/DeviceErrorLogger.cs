/*
 * Records a device alarm as a Countly event whose name joins severity and reason, for example
 * "WorstAlarm High - Overheat", with the device details from CreateDeviceSegmentation. It runs on
 * the thread pool and swallows failures.
 */
using CountlySDK;
using CountlySDK.CountlyCommon;

using System.Threading.Tasks;
using Daltetia.IO;

namespace CountlyAnalytics
{
    public sealed class DeviceErrorLogger
    {
        public static void LogWorstAlarm(IDevice device, string severity, string reason)
        {
            Task.Run(() =>
            {
                try
                {
                    var segmentation = DeviceConnection.CreateDeviceSegmentation(device);
                    CountlyBase.RecordEvent("WorstAlarm " + severity + " - " + reason, 1, segmentation);
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }
    }
}
