/*
 * Sends a device's worst alarm to Countly as an event in the background. The event reuses the
 * device fields from DeviceConnection.CreateDeviceSegmentation.
 */
using CountlySDK;
using CountlySDK.CountlyCommon;
using Daltetia.IO;
using System.Threading.Tasks;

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
                   
                    // Severity and reason are joined into the event name itself. For example,
                    // "High" and "Overheat" give "WorstAlarm High - Overheat".
                    CountlyBase.RecordEvent("WorstAlarm " + severity + " - " + reason, 1, segmentation);
                }
                catch
                {
                    //don't throw exceptions when trying to log crash data
                }
            });
        }
    }
}
