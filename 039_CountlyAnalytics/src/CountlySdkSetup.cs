/*
 * Starts the Countly SDK. Initialise fills a CountlyConfig with the server, build number,
 * stack-trace limits and value cap, calls Init and then SessionBegin; Shutdown ends that session.
 */
using CountlySDK;
using CountlySDK.CountlyCommon;
using CountlySDK.CountlyCommon.Entities;
using CountlySDK.Entities;

namespace CountlyAnalytics
{
    public static class CountlySdkSetup
    {
        internal const int MaxCustomValueLength = 1024;

        public static void Initialise(string buildNo, bool isPublic)
        {
            var config = new CountlyConfig();
            config.serverUrl = "https://analytics-server.example";
            // An attached debugger, debug mode or a non-public build each select the development
            // key; only a public run with neither uses the public key.
            config.appKey = System.Diagnostics.Debugger.IsAttached || Daltetia.Session.CurrentSessionConfiguration.IsDebugMode || !isPublic ? "DEVELOPMENT_APP_KEY" : "PUBLIC_APP_KEY";
            config.appVersion = buildNo;
            config.MaxStackTraceLineLength = 2000;
            config.MaxStackTraceLinesPerThread = 100;
            config.MaxValueSize = MaxCustomValueLength;
            Countly.Instance.Init(config);
            Countly.Instance.SessionBegin();
        }

        public static void Shutdown()
        {
            Countly.Instance.SessionEnd();
        }
    }
}
