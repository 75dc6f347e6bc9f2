/*
 * Records startup and device-information events to Countly without blocking the caller.
 * LogSplashClose starts a session, retrying once after halting the SDK if that start faults, then
 * records the splash-close event and view. The device-info event gathers processor, board and
 * system fields through WMI queries, plus per-screen sizes, into one Segmentation. Query and
 * property errors are published as InsertErrorEvent through the optional event aggregator instead
 * of being thrown, so one missing field never stops the event from being sent.
 */
using CountlySDK;
using CountlySDK.CountlyCommon;
using Prism.Events;
using Daltetia.Diagnostics;
using System;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CountlyAnalytics
{
    public sealed class CountlyStartupLogging
    {
        /// <summary>
        /// eventAggregator may be null; errors are then dropped silently because of the
        /// null-conditional calls.
        /// </summary>
        public void LogSplashClose(IEventAggregator eventAggregator)
        {
            Task.Run(() =>
            {
                try
                {
                    Task task = Countly.Instance.SessionBegin();
                    // The continuation runs only after SessionBegin finishes, while the code below
                    // goes on at once. The close-splash event may therefore be recorded before the
                    // session has started. On failure the SDK is halted and SessionBegin is called
                    // once more, and the result of that retry is not checked.
                    task.ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation
                            {
                                Title = "Error thrown starting countly session",
                                Details = $"Exception thrown starting countly exception. [Exception: {t.Exception}]"
                            });

                            CountlyBase.Halt(); //stop the sdk and try again to enable the countly session to start so we log intial the splashscreen close

                            Countly.Instance.SessionBegin();
                        }

                    });

                    // Called directly rather than through LogEventWithDeviceInfo, because this
                    // code already runs inside a background task covered by the catch below.
                    LogEventWithDeviceInfoInternal(Keys.CloseSplash, eventAggregator);

                    ButtonPress.ViewButtonPress(Keys.CloseSplash);
                }
                catch
                {
                    //don't throw exceptions when trying to log crash data
                }
            });
        }
        /// <summary>
        /// Public wrapper that moves the slow WMI and screen queries off the calling thread and
        /// swallows any exception the internal method lets through.
        /// </summary>
        public void LogEventWithDeviceInfo(string eventName, IEventAggregator eventAggregator)
        {
            //kick off this potentially long running task then move on, there's no need to await
            Task.Run(() =>
            {
                try
                {
                    LogEventWithDeviceInfoInternal(eventName, eventAggregator);
                }
                catch
                {
                    //don't throw exceptions when trying to log crash data
                }
            });
        }

        /// <summary>
        /// Has no catch of its own; a failure in RecordEvent or in screen enumeration reaches the
        /// caller's catch.
        /// </summary>
        private void LogEventWithDeviceInfoInternal(string eventName, IEventAggregator eventAggregator)
        {
            Segmentation segmentation = new Segmentation();

            AddInfo("select * from Win32_Processor", segmentation, eventAggregator, "NumberOfCores", "MaxClockSpeed");

            // The board's WMI property "Manufacturer" is stored as "BoardManufacturer". That keeps
            // it apart from the Win32_ComputerSystem "Manufacturer" added on the next line, which
            // uses the plain key.
            AddInfo("select * from Win32_BaseBoard", segmentation, eventAggregator, Tuple.Create("BoardManufacturer", "Manufacturer"), Tuple.Create("Product", "Product"));

            AddInfo("select * from Win32_ComputerSystem", segmentation, eventAggregator, "Manufacturer", "Model");

            // The index numbers the screen keys in the order of Screen.AllScreens. For two
            // monitors this gives ScreenWidth0, ScreenHeight0, BitsPerPixel0, then ScreenWidth1
            // and so on.
            int i = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                segmentation.Add($"ScreenWidth{i}", screen.Bounds.Width.ToString());
                segmentation.Add($"ScreenHeight{i}", screen.Bounds.Height.ToString());
                segmentation.Add($"BitsPerPixel{i}", screen.BitsPerPixel.ToString());
                i++;
            }

            CountlyBase.RecordEvent(eventName, 1, segmentation);
        }

        /// <summary>
        /// In each tuple, Item1 is the Segmentation key and Item2 is the WMI property name. Every
        /// object the query returns is visited. A query that returns several objects, such as one
        /// per processor, therefore adds the same key once per object.
        /// </summary>
        private void AddInfo(string query, Segmentation segmentation, IEventAggregator eventAggregator, params Tuple<string, string>[] keys)
        {
            try
            {
                using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject managementBaseObject in moSearcher.Get())
                    {
                        // Disposes each result object after its properties are read.
                        using (managementBaseObject)
                        {
                            foreach (var key in keys)
                            {
                                // A per-property try lets the remaining keys still be read after
                                // one property fails. Null property values are skipped, not added.
                                try
                                {
                                    object obj = managementBaseObject[key.Item2];
                                    if (obj != null)
                                        segmentation.Add(key.Item1, obj.ToString());
                                }
                                catch (Exception ex)
                                {
                                    eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation
                                    {
                                        Title = $"Error thrown retrieving device info {key.Item2} for query {query}",
                                        Details = $"Exception thrown retrieving . [Exception: {ex}]"
                                    });
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation
                {
                    Title = $"Error thrown retrieving for device info query {query}",
                    Details = $"Exception thrown retrieving device info. [Exception: {ex}]"
                });
            }
        }

        private void AddInfo(string query, Segmentation segmentation, IEventAggregator eventAggregator, params string[] keys)
        {
            // Maps each name to a tuple that uses it both as the Segmentation key and as the WMI
            // property name.
            this.AddInfo(query, segmentation, eventAggregator, keys.Select(k => Tuple.Create(k, k)).ToArray());
        }
    }
}
