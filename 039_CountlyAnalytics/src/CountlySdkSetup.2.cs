/*
 * Configures the Countly SDK and starts a session at launch. Shutdown ends that session, so it
 * belongs after Initialise.
 */
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;
using CountlySDK;
using CountlySDK.Entities;
using Daltetia.Session;

namespace CountlyAnalytics
{
    /// <summary>
    /// This class controls whether the application is in debug (staging) or release (production) mode 
    /// </summary>
    public static class CountlySdkSetup
    {
        public static void Initialise(string buildNo, bool isPublic)
        {
            // The staging key is picked if a debugger is attached, the session is in debug mode,
            // or the build is not public. The production key is used only when all three are
            // false.
            var config = new CountlyConfig
            {
                serverUrl = "https://analytics-server.example",
                appKey = Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode || isPublic == false ? "STAGING_APP_KEY" : "PRODUCTION_APP_KEY",
                appVersion = buildNo,
                MaxStackTraceLineLength = 2000,
                MaxStackTraceLinesPerThread = 100
            };
            Countly.Instance.Init(config);
            // Init must come before SessionBegin, because the session uses the config just set.
            Countly.Instance.SessionBegin();
        }

        public static void Shutdown()
        {
            Countly.Instance.SessionEnd();
        }
    }
}
