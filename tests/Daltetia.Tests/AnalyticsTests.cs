/*
 * Checks that analytics calls end up in CountlyBase.Recorded. The constructor initialises the SDK
 * setup before each test, so a session is already open, and Dispose shuts it down afterwards.
 * Records are handed over on a pool thread, so every assertion first polls with Recorded<T>. The
 * crash tests build exceptions that were really thrown, so they carry stack traces. They then
 * check how the report merges per-call info, CrashContext entries and exception Data, and how it
 * lays out the exception chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CountlyAnalytics;
using CountlySDK.CountlyCommon;
using CountlySDK.CountlyCommon.Entities;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J40 analytics: after CountlySdkSetup.Initialise the recorders reach the Countly client (the in-memory stand-in).</summary>
    public class AnalyticsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test runs after its own Initialise
        /// call with version "1.2.3".
        /// </summary>
        public AnalyticsTests() => CountlySdkSetup.Initialise("1.2.3", false);

        public void Dispose()
        {
            // The setup is shut down before the client is halted; both run after every test,
            // whether it passed or failed.
            CountlySdkSetup.Shutdown();
            CountlyBase.Halt();
        }

        /// <summary>The recorders hand over on a pool thread: wait (bounded) for the first record that matches.</summary>
        static T Recorded<T>(Func<T, bool> match) where T : class
        {
            // The loop polls every 10 ms. Once 30000 ms have passed it returns the null found, so
            // the caller's Assert.NotNull fails instead of the test hanging.
            var clock = Stopwatch.StartNew();
            while (true)
            {
                // FirstOrDefault looks at every record so far, so each test matches on keys or
                // messages prefixed with "AnalyticsTests".
                var found = CountlyBase.Recorded.OfType<T>().FirstOrDefault(match);
                if (found != null || clock.ElapsedMilliseconds > 30000)
                    return found;
                Thread.Sleep(10);
            }
        }

        static Exception Thrown(Func<Exception> make)
        {
            // Throwing and catching gives the exception a stack trace whose frames lie in this
            // class, which the crash tests inspect line by line.
            try { throw make(); }
            catch (Exception e) { return e; }
        }

        [Fact]
        public void Initialise_opens_a_session_and_button_presses_and_views_are_recorded()
        {
            Assert.True(CountlyBase.IsSessionOpen);

            ButtonPress.LogButtonPress("AnalyticsTests.Connect", "Clicked");
            ButtonPress.ViewButtonPress("AnalyticsTests.View");

            var press = Recorded<RecordedEvent>(e => e.Key == "AnalyticsTests.Connect");
            Assert.NotNull(press);
            Assert.Equal(1, press.Count);
            // The second argument of LogButtonPress becomes a single segmentation pair under the
            // key "Action".
            Assert.Equal(new[] { new KeyValuePair<string, string>("Action", "Clicked") }, press.Segmentation);
            Assert.NotNull(Recorded<RecordedView>(v => v.Name == "AnalyticsTests.View"));
        }

        [Fact]
        public void Crash_report_carries_the_exception_chain_its_data_and_the_context_where_per_call_keys_win()
        {
            var exception = Thrown(() =>
            {
                // The inner exception is thrown on its own, so both links of the chain carry stack
                // traces.
                var inner = Thrown(() => new IOException("AnalyticsTests inner"));
                inner.Data["Shared"] = "from inner";
                inner.Data["Empty"] = null;
                return new InvalidOperationException("AnalyticsTests outer", inner);
            });
            exception.Data["Shared"] = "from outer";
            exception.Data["Outer"] = "o";
            CrashContext.Set("AnalyticsTests.Gpu", "context gpu");
            CrashContext.Set("AnalyticsTests.Call", "context value");
            var callInfo = new Dictionary<string, string> { ["AnalyticsTests.Call"] = "call value" };

            CrashLogger.LogException(exception, callInfo);
            // Clearing the dictionary after the call must not change the report, which still
            // expects "call value" below.
            callInfo.Clear();

            var report = Recorded<RecordedException>(r => r.Error == "AnalyticsTests outer");
            Assert.NotNull(report);
            Assert.False(report.Unhandled);
            // Per-call info beats CrashContext for the same key. Context keys with no clash stay
            // in the report. For "Shared", set on both exceptions, the inner value wins. A null
            // Data value is reported as "Null value".
            Assert.Equal("call value", report.CustomInfo["AnalyticsTests.Call"]);
            Assert.Equal("context gpu", report.CustomInfo["AnalyticsTests.Gpu"]);
            Assert.Equal("o", report.CustomInfo["Outer"]);
            Assert.Equal("from inner", report.CustomInfo["Shared"]);
            Assert.Equal("Null value", report.CustomInfo["Empty"]);

            // The chain is expected as a "Type message" header followed by its "   at" frames: the
            // outer exception first, the inner one further down.
            var lines = report.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("System.InvalidOperationException AnalyticsTests outer", lines[0]);
            Assert.StartsWith("   at Daltetia.Tests.AnalyticsTests", lines[1]);
            var innerAt = Array.IndexOf(lines, "System.IO.IOException AnalyticsTests inner");
            Assert.True(innerAt > 1);
            Assert.StartsWith("   at ", lines[innerAt + 1]);
            // A thrown exception has its own frames, so no "Reported from" fallback line may
            // appear.
            Assert.DoesNotContain(lines, l => l.StartsWith("Reported from"));
        }

        [Fact]
        public void Crash_report_of_an_exception_never_thrown_names_the_reporting_site_instead()
        {
            // This exception is never thrown and so has no stack trace. The report instead names
            // the site of the LogException call, and the test looks for its own method name there.
            CrashLogger.LogException(new TimeoutException("AnalyticsTests unthrown"));

            var report = Recorded<RecordedException>(r => r.Error == "AnalyticsTests unthrown");
            Assert.NotNull(report);
            var lines = report.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("System.TimeoutException AnalyticsTests unthrown", lines[0]);
            Assert.Equal("Reported from (exception carried no stack trace):", lines[1]);
            Assert.Contains(nameof(Crash_report_of_an_exception_never_thrown_names_the_reporting_site_instead), lines[2]);
        }
    }
}
