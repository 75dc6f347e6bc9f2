/*
 * Records a named Countly event, counted once, with the given text under segmentation key "data".
 * It runs on a thread-pool task so callers never wait, maps a null name to an empty string and
 * swallows SDK failures.
 */
using CountlySDK;
using CountlySDK.CountlyCommon;
using System.Threading.Tasks;

namespace CountlyAnalytics
{
    public static class AppLogger
    {
        public static void Log(string logName, string logData)
        {
            Task.Run(() =>
            {
                try
                {
                    var segmentation = new Segmentation();
                    segmentation.Add("data", logData);
                    CountlyBase.RecordEvent(logName ?? "", 1, segmentation);
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }
    }
}
