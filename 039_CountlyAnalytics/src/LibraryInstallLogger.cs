using CountlySDK;
using CountlySDK.CountlyCommon;
using System.Threading.Tasks;

namespace CountlyAnalytics
{
    public static class LibraryInstallLogger
    {
        /// <summary>
        /// Record why a library install was rejected, with the library's account and the expected
        /// account, as a countable event.
        /// </summary>
        public static void LogInstallDenied(string reason, string libraryAccountId, string expectedAccountId)
        {
            Task.Run(() =>
            {
                try
                {
                    var segmentation = new Segmentation();
                    // The reason is added as given, while null account ids fall back to empty
                    // strings.
                    segmentation.Add("reason", reason);
                    segmentation.Add("libraryAccountId", libraryAccountId ?? string.Empty);
                    segmentation.Add("expectedAccountId", expectedAccountId ?? string.Empty);

                    // A fixed event name keeps all rejections counted together, with the details
                    // only in segmentation.
                    CountlyBase.RecordEvent("OemLibraryInstallDenied", 1, segmentation);
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }
    }
}
