/*
 * Records each log entry as one Countly event, with its text stored under the "data" segmentation
 * key.
 */
using CountlySDK;

namespace CountlyAnalytics
{
    public static class GenericLogger
    {
        public static void Log(string logName, string logData)
        {
            var segmentation = new Segmentation();
            segmentation.Add("data", logData);
            // A null log name is recorded as an empty string.
            CountlySDK.CountlyCommon.CountlyBase.RecordEvent(logName ?? "", 1, segmentation);
        }
    }
}
