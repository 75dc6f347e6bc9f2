/*
 * Reports UI activity to Countly on background tasks. LogButtonPress records the button name as an
 * event with the action under "Action". ViewButtonPress records the name as a view instead. Both
 * return at once and swallow every failure.
 */
using CountlySDK;
using CountlySDK.CountlyCommon;
using System.Threading.Tasks;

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
                    Segmentation segmentation = new Segmentation();
                    // A null buttonName becomes an empty event name rather than failing the call.
                    segmentation.Add("Action", actionPerformed);

                    //add events
                    CountlyBase.RecordEvent(buttonName ?? "", 1, segmentation);
                }
                catch
                {
                    //don't throw exceptions when trying to log crash data
                }
            });
        }

        public static void ViewButtonPress(string buttonName)
        {
            Task.Run(() =>
            {
                try
                {
                    // CountlyStartupLogging also calls this with Keys.CloseSplash, so names here
                    // need not come from buttons.
                    Countly.Instance.RecordView(buttonName??"");
                }
                catch
                {
                    //don't throw exceptions when trying to log crash data
                }
            });
        }

    }
}
