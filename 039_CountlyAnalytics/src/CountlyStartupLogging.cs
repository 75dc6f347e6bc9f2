/*
 * Gathers hardware details through WMI queries and Windows Forms screen data and records them as
 * segmentation on one Countly event. LogSplashClose also starts the Countly session and records a
 * CloseSplash view, while LogEventWithDeviceInfo records the same device snapshot under any event
 * name. The public methods run on the thread pool and swallow failures. WMI errors during
 * gathering are instead published as InsertErrorEvent messages through the supplied event
 * aggregator, which may be null. GPU name and driver version are also written to CrashContext, so
 * later crash reports carry them.
 */
using System.Linq;
using System.Management;
using System.Windows.Forms;
using CountlySDK;
using CountlySDK.CountlyCommon;
using System;
using System.Threading.Tasks;
using Daltetia.Diagnostics;
using Prism.Events;

namespace CountlyAnalytics
{
    public sealed class CountlyStartupLogging
    {
        public void LogSplashClose(IEventAggregator eventAggregator)
        {
            Task.Run(() =>
            {
                try
                {
                    // The session start is not awaited, so the device-info event and the view
                    // below are recorded without waiting for it.
                    var beginSession = Countly.Instance.SessionBegin();
                    beginSession.ContinueWith(t =>
                    {
                        // On a faulted start the error is published, the SDK is halted and a
                        // session is begun once more; the outcome of that second attempt is not
                        // observed.
                        if (t.Exception != null)
                        {
                            eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation
                            {
                                Title = "Error thrown starting countly session",
                                Details = $"Exception thrown starting countly exception. [Exception: {t.Exception}]"
                            });
                            CountlyBase.Halt();
                            Countly.Instance.SessionBegin();
                        }
                    });

                    // Calls the internal helper directly because this code already runs on a pool
                    // thread inside a try.
                    LogEventWithDeviceInfoInternal("CloseSplash", eventAggregator);
                    ButtonPress.ViewButtonPress("CloseSplash");
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }

        public void LogEventWithDeviceInfo(string eventName, IEventAggregator eventAggregator)
        {
            Task.Run(() =>
            {
                try
                {
                    LogEventWithDeviceInfoInternal(eventName, eventAggregator);
                }
                catch
                {
                    // Telemetry must never crash the app; swallow any SDK failure.
                }
            });
        }

        /// <summary>
        /// Queries run in a fixed order and each adds its own keys, so a failed query only leaves
        /// its own keys out of the event.
        /// </summary>
        private void LogEventWithDeviceInfoInternal(string eventName, IEventAggregator eventAggregator)
        {
            var segmentation = new Segmentation();
            AddInfo("select * from Win32_Processor", segmentation, eventAggregator, "NumberOfCores", "MaxClockSpeed");
            // The board's Manufacturer property is stored as BoardManufacturer, so it does not
            // share a key with the computer system's Manufacturer added next.
            AddInfo("select * from Win32_BaseBoard", segmentation, eventAggregator,
                Tuple.Create("BoardManufacturer", "Manufacturer"), Tuple.Create("Product", "Product"));
            AddInfo("select * from Win32_ComputerSystem", segmentation, eventAggregator, "Manufacturer", "Model");
            AddGpuInfo(segmentation, eventAggregator);

            int count = 0;
            // Keys carry the screen's index, so two monitors give ScreenWidth0 and ScreenWidth1,
            // with height and bit depth keyed the same way.
            foreach (var screen in Screen.AllScreens)
            {
                segmentation.Add($"ScreenWidth{count}", screen.Bounds.Width.ToString());
                segmentation.Add($"ScreenHeight{count}", screen.Bounds.Height.ToString());
                segmentation.Add($"BitsPerPixel{count}", screen.BitsPerPixel.ToString());
                count++;
            }

            CountlyBase.RecordEvent(eventName, 1, segmentation);
        }

        private void AddGpuInfo(Segmentation segmentation, IEventAggregator eventAggregator)
        {
            try
            {
                // Indexes GPUs in enumeration order. The index advances for every controller, even
                // one with neither property, so keys stay matched to result positions.
                int gpuIndex = 0;
                using (var searcher = new ManagementObjectSearcher(
                    "select Name, DriverVersion from Win32_VideoController"))
                using (var results = searcher.Get())
                {
                    foreach (ManagementBaseObject o in results)
                    {
                        // Each result object is disposed after use; the collection and searcher
                        // are disposed by the outer using blocks.
                        using (o)
                        {
                            var name = o["Name"]?.ToString();
                            var driverVersion = o["DriverVersion"]?.ToString();

                            // Record into the flat crash context (plain Set key/value) AND the
                            // startup-event segmentation, so GPU / driver version lands on crashes
                            // exactly like the other context fields.
                            if (name != null)
                            {
                                segmentation.Add($"GpuName{gpuIndex}", name);
                                CrashContext.Set($"GpuName{gpuIndex}", name);
                            }

                            if (driverVersion != null)
                            {
                                segmentation.Add($"GpuDriverVersion{gpuIndex}", driverVersion);
                                CrashContext.Set($"GpuDriverVersion{gpuIndex}", driverVersion);
                            }

                            gpuIndex++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failing query or enumeration stops GPU gathering at that point, and keys
                // already added stay in place; the error is published, not thrown.
                eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation
                {
                    Title = "Error thrown retrieving device info for query Win32_VideoController",
                    Details = $"Exception thrown retrieving device info. [Exception: {e}]"
                });
            }
        }

        /// <summary>
        /// Runs the query and adds one segmentation entry per record per requested property. Each
        /// (keyName, propertyName) pair maps the WMI property to the Countly segmentation key; the
        /// string overload below keeps the original behaviour where the key and property are the same.
        /// </summary>
        private void AddInfo(string query, Segmentation segmentation, IEventAggregator eventAggregator, params Tuple<string, string>[] keys)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                using (var results = searcher.Get())
                {
                    foreach (ManagementBaseObject o in results)
                    {
                        using (o)
                        {
                            foreach (var keyPair in keys)
                            {
                                // Per-property try, so one unreadable property is reported and
                                // skipped without losing the other properties of the same record.
                                try
                                {
                                    var value = o[keyPair.Item2];
                                    // A null property value adds no key, so an absent field is
                                    // simply missing from the event.
                                    if (value != null)
                                        segmentation.Add(keyPair.Item1, value.ToString());
                                }
                                catch (Exception e)
                                {
                                    eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation
                                    {
                                        Title = "Error thrown retrieving device info " + keyPair.Item2 + " for query " + query,
                                        Details = $"Exception thrown retrieving . [Exception: {e}]"
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the query itself or the enumeration fails; keys this query already
                // added remain.
                eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation
                {
                    Title = "Error thrown retrieving for device info query " + query,
                    Details = $"Exception thrown retrieving device info. [Exception: {e}]"
                });
            }
        }

        private void AddInfo(string query, Segmentation segmentation, IEventAggregator eventAggregator, params string[] keys)
        {
            // For example, "Model" becomes the pair ("Model", "Model").
            AddInfo(query, segmentation, eventAggregator, keys.Select(a => Tuple.Create(a, a)).ToArray());
        }
    }
}
