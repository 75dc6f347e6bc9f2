/*
 * Sends a named log entry to Countly as one event, with the text under the key "data", on a
 * background task so the caller never waits or sees an error.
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
                    Segmentation segmentation = new Segmentation();
                    // A null logName is sent as an empty event name; logData is passed to
                    // Segmentation.Add unchanged.
                    segmentation.Add("data", logData);

                    //add events
                    CountlyBase.RecordEvent(logName ?? "", 1, segmentation);
                }
                catch
                {
                    //don't throw exceptions when trying to log logs
                }
            });

        }
    }
}
