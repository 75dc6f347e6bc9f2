/*
 * Fire-and-forget UI telemetry. LogButtonPress records an event named after the button, with the
 * action under key "Action". ViewButtonPress records a Countly view under the given name. Both run
 * on the thread pool, turn a null name into an empty string and swallow SDK failures.
 */
using System.Threading.Tasks;
using CountlySDK;
using CountlySDK.CountlyCommon;

namespace CountlyAnalytics
{
    public sealed class ButtonPress
    {
        public static void LogButtonPress(string buttonName, string actionPerformed)
        {
            Task.Run(() =>
            {
                try
                {
                    var segmentation = new Segmentation();
                    segmentation.Add("Action", actionPerformed);
                    CountlyBase.RecordEvent(buttonName ?? "", 1, segmentation);
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }

        public static void ViewButtonPress(string buttonName)
        {
            Task.Run(() =>
            {
                try
                {
                    Countly.Instance.RecordView(buttonName ?? "");
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }
    }
}
