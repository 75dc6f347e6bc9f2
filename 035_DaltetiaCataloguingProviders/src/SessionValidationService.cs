/*
 * Compares the values a session applied to a device with the values read back from that device,
 * and can copy differing session values onto the device entities and compare again. ValidateAsync
 * keeps the session entities that the metadata lists as direct-copy members, that pass the options
 * filter and that have a non-empty Value. It then asks the device's synchroniser to refresh the
 * matching device entities and compares the Value properties through reflection. Failures come
 * back as EntityComparisonResult statuses rather than exceptions, and progress is reported as a
 * fraction from 0 to 1. ValidateWithRetryAsync wraps ValidateAsync in a loop that re-applies
 * values and validates again, and GetAlteredEntities lists the same selection with display names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.Cataloguing;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Comparison;
using Daltetia.IO;
using CountlyAnalytics;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Exported with a NonShared creation policy, so each import receives its own instance and the
    /// instance fields are never shared between consumers; only the static property cache is
    /// shared.
    /// </summary>
    [Export(typeof(ISessionValidationService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SessionValidationService : ISessionValidationService
    {
        /// <summary>
        /// Passed to CreateSynchroniser as the limit for reading device values; when the
        /// synchroniser raises TimedOut, ValidateAsync reports ComparisonStatus.TimedOut.
        /// </summary>
        private static readonly TimeSpan SyncTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Maps each runtime entity type to its public "Value" property, or to null when the type
        /// has none, so each type is looked up once across all instances and threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo> _valuePropertyCache = new ConcurrentDictionary<Type, PropertyInfo>();

        /// <summary>
        /// Supplies, per model and interface number, the DirectCopyMembers list that decides which
        /// session entities take part in validation.
        /// </summary>
        private IDeviceCloneArchiveParseMetadataProvider _metadataProvider;
        private IEntityDisplayNameProvider _displayNameProvider;
        private IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public SessionValidationService(
            IDeviceCloneArchiveParseMetadataProvider metadataProvider,
            IEntityDisplayNameProvider displayNameProvider,
            IEventAggregator eva)
        {
            _metadataProvider = metadataProvider;
            _displayNameProvider = displayNameProvider;
            _eventAggregator = eva;
        }
        
        /// <summary>
        /// Progress runs 0 at the start, 0.1 after selection, 0.1 to 0.6 during the sync and 0.6 to
        /// 1.0 during comparison. Any exception raised inside the try is turned into a Failed
        /// result carrying the exception message.
        /// </summary>
        public async Task<EntityComparisonResult> ValidateAsync(
            SessionDevice sessionDevice,
            IDevice device,
            Action<double> progressCallback,
            SessionValidationOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            progressCallback(0);

            try
            {
                var metadata = _metadataProvider.Fetch(
                    device.DeviceInfo.ModelNo,
                    device.DeviceInfo.InterfaceNo);

                // Anonymous-type keys compare by value, so an entity is kept only when its
                // (ObjectNumber, MethodNumber, LayerNumber) triple equals a direct-copy member's
                // triple. Entities whose Value is null, missing or a zero-length byte array are
                // then dropped and never compared.
                var writableSessionEntities = sessionDevice.DeviceState.AllEntities
                    .Join(
                        metadata.DirectCopyMembers,
                        e => new { e.ObjectNumber, e.MethodNumber, e.LayerNumber },
                        m => new { m.ObjectNumber, m.MethodNumber, m.LayerNumber },
                        (e, m) => new { e, m })
                    .Where(pair => options.ShouldValidateEntity(pair.e))
                    .Select(pair => pair.e)
                    .Where(e => !IsEmptyValue(GetEntityValue(e)))
                    .ToList();

                // The removals happen before the type counts are built, so the counts, the sync
                // list and the compared total all reflect only the remaining entities.
                if (!device.DeviceInfo.IsDanteInstalled)
                {
                    writableSessionEntities.RemoveAll(SessionValidationOptions.IsDanteEntity);
                    writableSessionEntities.RemoveAll(SessionValidationOptions.HasDanteDependentValue);
                }

                // Build counts by type to determine if type is unique (only one instance)
                var typeInstanceCounts = writableSessionEntities
                    .GroupBy(e => e.GetType())
                    .ToDictionary(g => g.Key, g => g.Count());

                // Only device entities whose triple matches a kept session entity are handed to
                // the synchroniser, so it reads just the values that will be compared.
                var deviceEntitiesToSync = device.Layout.AllEntities
                    .Join(
                        writableSessionEntities,
                        de => new { de.ObjectNumber, de.MethodNumber, de.LayerNumber },
                        se => new { se.ObjectNumber, se.MethodNumber, se.LayerNumber },
                        (de, se) => de)
                    .ToList();

                progressCallback(0.1);

                // A device that does not implement the synchronisable interface cannot be
                // refreshed, so the else branch returns Failed without comparing anything.
                if (device is IDeviceEntitiesSynchronizable syncableDevice)
                {
                    // This check runs before the synchroniser is created; isDisconnected is set so
                    // callers can tell this case apart from other failures.
                    if (!device.IsConnected())
                    {
                        return new EntityComparisonResult(
                            status: ComparisonStatus.Failed,
                            statusMessage: "Device disconnected before validation could start",
                            isDisconnected: true,
                            mismatches: new List<EntityValueMismatch>(),
                            comparisonTime: DateTime.UtcNow);
                    }

                    var synchroniser = syncableDevice.CreateSynchroniser(deviceEntitiesToSync, SyncTimeout);
                    // The finally block disposes the synchroniser when it implements IDisposable,
                    // on every exit path, including the early timeout return and any rethrown
                    // Start exception.
                    try
                    {
                        // The TaskCompletionSource turns the event-driven synchroniser into
                        // something that can be awaited. Completion sets true, a timeout or
                        // disconnect sets false, and a Start exception is stored as the task's
                        // exception. The TrySet calls let the first signal win and ignore later
                        // ones.
                        var tcs = new TaskCompletionSource<bool>();
                        bool disconnectedDuringSync = false;

                        EventHandler<DeviceDisconnectedEventArgs> disconnectedHandler = null;
                        // Detaches only itself. The captured flag lets the result say whether the
                        // false outcome came from a disconnect or from a timeout.
                        disconnectedHandler = (s, e) =>
                        {
                            disconnectedDuringSync = true;
                            device.DeviceDisconnected -= disconnectedHandler;
                            tcs.TrySetResult(false);
                        };
                        device.DeviceDisconnected += disconnectedHandler;

                        EventHandler<EventArgs> progressHandler = (s, e) =>
                        {
                            // Maps the synchroniser's percentage onto 0.1–0.6; for example,
                            // Progress 50 gives 0.1 + 0.5 × 0.5 = 0.35.
                            var syncProgress = 0.1 + (synchroniser.Progress / 100.0) * 0.5;
                            progressCallback(syncProgress);
                        };

                        EventHandler<SynchronizationCompletedEventArgs> completedHandler = null;
                        EventHandler<EventArgs> timedOutHandler = null;

                        // The Completed and TimedOut handlers each detach all four handlers before
                        // signalling, so no further progress reports or signals arrive after the
                        // await resumes.
                        completedHandler = (s, e) =>
                        {
                            device.DeviceDisconnected -= disconnectedHandler;
                            synchroniser.Completed -= completedHandler;
                            synchroniser.TimedOut -= timedOutHandler;
                            synchroniser.ProgressChanged -= progressHandler;
                            tcs.TrySetResult(true);
                        };

                        timedOutHandler = (s, e) =>
                        {
                            device.DeviceDisconnected -= disconnectedHandler;
                            synchroniser.Completed -= completedHandler;
                            synchroniser.TimedOut -= timedOutHandler;
                            synchroniser.ProgressChanged -= progressHandler;
                            tcs.TrySetResult(false);
                        };

                        synchroniser.ProgressChanged += progressHandler;
                        synchroniser.Completed += completedHandler;
                        synchroniser.TimedOut += timedOutHandler;

                        // If Start throws, the handlers are detached and the exception is stored
                        // in the task. Awaiting it rethrows into the outer catch, which returns
                        // Failed with "Validation failed: " plus the message.
                        try
                        {
                            synchroniser.Start();
                        }
                        catch (Exception ex)
                        {
                            device.DeviceDisconnected -= disconnectedHandler;
                            synchroniser.ProgressChanged -= progressHandler;
                            synchroniser.Completed -= completedHandler;
                            synchroniser.TimedOut -= timedOutHandler;
                            tcs.TrySetException(ex);
                        }

                        // A timeout and a disconnect both return TimedOut status; isDisconnected
                        // and the message tell which one happened.
                        bool syncSucceeded = await tcs.Task;
                        if (!syncSucceeded)
                        {
                            return new EntityComparisonResult(
                                status: ComparisonStatus.TimedOut,
                                isDisconnected: disconnectedDuringSync,
                                statusMessage: disconnectedDuringSync
                                    ? "Device disconnected during validation"
                                    : "Device sync timed out while reading values",
                                mismatches: new List<EntityValueMismatch>(),
                                comparisonTime: DateTime.UtcNow);
                        }
                    }
                    finally
                    {
                        (synchroniser as IDisposable)?.Dispose();
                    }
                }
                else
                {
                    return new EntityComparisonResult(
                        status: ComparisonStatus.Failed,
                        statusMessage: "Device does not support entity synchronization",
                        mismatches: new List<EntityValueMismatch>(),
                        comparisonTime: DateTime.UtcNow);
                }

                progressCallback(0.6);

                // Keyed by triple over the whole layout. ToDictionary throws on a duplicate
                // triple, and the outer catch then returns Failed.
                var deviceEntityLookup = device.Layout.AllEntities.ToDictionary(d => (d.ObjectNumber, d.MethodNumber, d.LayerNumber));
                var allMismatches = new List<EntityValueMismatch>();
                int comparedCount = 0;
                // A session entity with no device counterpart still counts toward comparedCount
                // and the total, but it never produces a mismatch.
                int totalToCompare = writableSessionEntities.Count;

                foreach (var sessionEntity in writableSessionEntities)
                {
                    EntityBase deviceEntity;
                    deviceEntityLookup.TryGetValue((sessionEntity.ObjectNumber, sessionEntity.MethodNumber, sessionEntity.LayerNumber), out deviceEntity);

                    if (deviceEntity != null)
                    {
                        object expectedValue = GetEntityValue(sessionEntity);
                        object actualValue = GetEntityValue(deviceEntity);

                        // Byte arrays, strings and other values each follow the separate equality
                        // rules in ValuesEqual.
                        if (!ValuesEqual(expectedValue, actualValue))
                        {
                            var entityType = sessionEntity.GetType();
                            var entityTypeName = entityType.Name;
                            // Check if this is the only instance of its type - determines which name to use
                            bool isDeviceLevel = typeInstanceCounts.TryGetValue(entityType, out int count) && count == 1;
                            // Index is passed one-based, so Index 0 becomes 1. When the provider
                            // is null or returns null, the class name is used instead.
                            string displayName = _displayNameProvider?.GetDisplayName(entityTypeName, sessionEntity.Index + 1, isDeviceLevel);
                            // Set when either side is a byte array, even if the other side is not
                            // one.
                            bool isBinaryData = expectedValue is byte[] || actualValue is byte[];

                            var mismatch = new EntityValueMismatch
                            {
                                ObjectNumber = sessionEntity.ObjectNumber,
                                MethodNumber = sessionEntity.MethodNumber,
                                LayerNumber = sessionEntity.LayerNumber,
                                ExpectedValue = expectedValue,
                                ActualValue = actualValue,
                                ExpectedValueDisplay = FormatDisplayValue(expectedValue),
                                ActualValueDisplay = FormatDisplayValue(actualValue),
                                IsBinaryData = isBinaryData,
                                EntityTypeName = displayName ?? entityTypeName
                            };

                            allMismatches.Add(mismatch);
                        }
                    }

                    comparedCount++;
                    if (totalToCompare > 0)
                    {
                        // For example, after 5 of 10 entities the progress is 0.6 + 0.4 × 5 / 10 =
                        // 0.8, and the last entity reaches exactly 1.0.
                        var compareProgress = 0.6 + (0.4 * comparedCount / totalToCompare);
                        progressCallback(compareProgress);
                    }
                }

                // Logging runs only when something differs; errors inside it are handled there and
                // do not change the returned result.
                if (allMismatches.Any())
                {
                    LogReconciliationFailures(device, allMismatches);
                }

                // Returns PartialMatch when any mismatch exists, otherwise Success; for example, 3
                // mismatches give "3 values differ".
                return new EntityComparisonResult(
                    status: allMismatches.Any() ? ComparisonStatus.PartialMatch : ComparisonStatus.Success,
                    statusMessage: allMismatches.Any() ? $"{allMismatches.Count} values differ" : "All values match",
                    mismatches: allMismatches,
                    totalEntitiesCompared: comparedCount,
                    comparisonTime: DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                // The exception is reduced to its message and returned as Failed with an empty
                // mismatch list.
                return new EntityComparisonResult(
                    status: ComparisonStatus.Failed,
                    statusMessage: "Validation failed: " + ex.Message,
                    mismatches: new List<EntityValueMismatch>(),
                    comparisonTime: DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Only null and zero-length byte arrays count as empty; empty strings and zero numbers
        /// still count as values and are compared.
        /// </summary>
        static bool IsEmptyValue(object value)
        {
            if (value == null)
                return true;

            if (value is byte[] bytes && bytes.Length == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Reads the Value property found through the shared cache and returns null when the
        /// entity's type has no such property, which lets any entity type be read the same way.
        /// </summary>
        private object GetEntityValue(EntityBase entity)
        {
            var type = entity.GetType();
            var prop = _valuePropertyCache.GetOrAdd(
                type,
                t => t.GetProperty("Value"));
            return prop?.GetValue(entity);
        }

        /// <summary>
        /// Two nulls are equal, and exactly one null is unequal; the type checks below run only
        /// when both values are present.
        /// </summary>
        private bool ValuesEqual(object expected, object actual)
        {
            if (expected == null && actual == null) return true;
            if (expected == null || actual == null) return false;

            // Arrays of equal length are compared byte by byte. Arrays of different lengths are
            // equal only when both contain nothing but zero bytes, so four zero bytes equal eight
            // zero bytes, but {1} does not equal {1, 0}.
            if (expected is byte[] expectedBytes && actual is byte[] actualBytes)
            {
                if (expectedBytes.Length == actualBytes.Length)
                    return expectedBytes.SequenceEqual(actualBytes);

                bool expectedAllZero = expectedBytes.All(b => b == 0);
                bool actualAllZero = actualBytes.All(b => b == 0);
                if (expectedAllZero && actualAllZero)
                    return true;

                return false;
            }
            
            // Trailing whitespace is trimmed first and trailing '\0' characters next, so both
            // "Name  " and "Name\0\0" match "Name". This is also why space-padded retry values
            // still match.
            if (expected is string expectedStr && actual is string actualStr)
            {
                var expectedTrimmed = expectedStr.TrimEnd().TrimEnd('\0');
                var actualTrimmed = actualStr.TrimEnd().TrimEnd('\0');
                return expectedTrimmed == actualTrimmed;
            }

            // Falls back to Equals on the boxed values, so a boxed int never equals a boxed long
            // of the same number, and doubles must match exactly.
            return expected.Equals(actual);
        }

        /// <summary>
        /// Builds a text report with device details and mismatch entries and sends it through
        /// AppLogger.Log under a fixed event name. Any exception is published as an
        /// InsertExceptionEvent instead of being rethrown, so validation is never interrupted by
        /// logging.
        /// </summary>
        private void LogReconciliationFailures(IDevice device, List<EntityValueMismatch> mismatches)
        {
            try
            {
                var deviceInfo = device?.DeviceInfo;
                var sb = new StringBuilder();
                sb.AppendLine($"Device: {deviceInfo?.DeviceName ?? "Unknown"}");
                sb.AppendLine($"Model: {deviceInfo?.OemModelName ?? "Unknown"}");
                sb.AppendLine($"ModelNo: {deviceInfo?.ModelNo}");
                sb.AppendLine($"InterfaceNo: {deviceInfo?.InterfaceNo}");
                sb.AppendLine($"MismatchCount: {mismatches.Count}");
                sb.AppendLine("Mismatches:");

                // At most 50 entries are listed; with 73 mismatches the report shows 50 entries
                // and then "... and 23 more".
                foreach (var m in mismatches.Take(50))
                {
                    var expectedStr = FormatValueForLogging(m.ExpectedValue);
                    var actualStr = FormatValueForLogging(m.ActualValue);

                    sb.AppendLine($"  - {m.EntityTypeName} (Obj:{m.ObjectNumber}, Method:{m.MethodNumber}, Layer:{m.LayerNumber})");
                    sb.AppendLine($"    Expected: {expectedStr}");
                    sb.AppendLine($"    Actual: {actualStr}");
                }

                if (mismatches.Count > 50)
                {
                    sb.AppendLine($"  ... and {mismatches.Count - 50} more");
                }

                AppLogger.Log("SessionFileReconciliationFailures", sb.ToString());
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                {
                    Exception = ex,
                    Details = $"Failed to log reconciliation failures to Countly: {ex.Message}",
                    Title = "Failed to log reconciliation failures to Countly",
                });
            }
        }

        /// <summary>
        /// Uses the G6 format for floating values, giving at most six significant digits, so
        /// 3.14159265 shows as "3.14159". Byte arrays show only their length, such as "[12 bytes]".
        /// </summary>
        private static string FormatDisplayValue(object value)
        {
            if (value == null) return "(null)";
            if (value is double d) return d.ToString("G6");
            if (value is float f) return f.ToString("G6");
            if (value is byte[] bytes) return $"[{bytes.Length} bytes]";
            return value.ToString();
        }

        /// <summary>
        /// Byte arrays are shown as hyphen-separated hex pairs from BitConverter, limited to the
        /// first 16 bytes followed by "..." when the array is longer; a 20-byte array prints 16
        /// pairs and then "...".
        /// </summary>
        private string FormatValueForLogging(object value)
        {
            if (value == null) return "(null)";
            if (value is byte[] bytes)
            {
                if (bytes.Length <= 16)
                    return $"byte[{bytes.Length}]: {BitConverter.ToString(bytes)}";
                else
                    return $"byte[{bytes.Length}]: {BitConverter.ToString(bytes, 0, 16)}...";
            }
            var valueStr = value.ToString();
            if (valueStr.Length > 100)
            {
                // Cuts at 100 characters. If character 99 is a high surrogate, the cut moves to 99
                // so a surrogate pair is not split. A 150-character string becomes its first 100
                // characters plus "...".
                int cutIndex = 100;
                if (char.IsHighSurrogate(valueStr[cutIndex - 1])) cutIndex--;
                return valueStr.Substring(0, cutIndex) + "...";
            }
            return valueStr;
        }
        
        /// <summary>
        /// Uses the same selection as ValidateAsync, without the device sync or the comparison.
        /// Exceptions are written to debug output, and the list built so far is returned, possibly
        /// empty.
        /// </summary>
        public IReadOnlyList<SessionEntityValue> GetAlteredEntities(
            SessionDevice sessionDevice,
            IDevice device,
            SessionValidationOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            var result = new List<SessionEntityValue>();

            try
            {
                var metadata = _metadataProvider.Fetch(
                    device.DeviceInfo.ModelNo,
                    device.DeviceInfo.InterfaceNo);

                var writableSessionEntities = sessionDevice.DeviceState.AllEntities
                    .Join(
                        metadata.DirectCopyMembers,
                        e => new { e.ObjectNumber, e.MethodNumber, e.LayerNumber },
                        m => new { m.ObjectNumber, m.MethodNumber, m.LayerNumber },
                        (e, m) => new { e, m })
                    .Where(pair => options.ShouldValidateEntity(pair.e))
                    .Select(pair => pair.e)
                    .Where(e => !IsEmptyValue(GetEntityValue(e)))
                    .ToList();

                if (!device.DeviceInfo.IsDanteInstalled)
                {
                    writableSessionEntities.RemoveAll(SessionValidationOptions.IsDanteEntity);
                    writableSessionEntities.RemoveAll(SessionValidationOptions.HasDanteDependentValue);
                }

                var typeInstanceCounts = writableSessionEntities
                    .GroupBy(e => e.GetType())
                    .ToDictionary(g => g.Key, g => g.Count());

                foreach (var entity in writableSessionEntities)
                {
                    var type = entity.GetType();
                    var entityTypeName = type.Name;
                    bool isDeviceLevel = typeInstanceCounts.TryGetValue(type, out int count) && count == 1;
                    var displayName = _displayNameProvider?.GetDisplayName(entityTypeName, entity.Index + 1, isDeviceLevel);
                    // False when the provider is missing or returns no name; in that case
                    // EntityTypeName holds the plain class name, the same as OriginalClassName.
                    var hasMapping = displayName != null;
                    var value = GetEntityValue(entity);

                    result.Add(new SessionEntityValue
                    {
                        ObjectNumber = entity.ObjectNumber,
                        MethodNumber = entity.MethodNumber,
                        LayerNumber = entity.LayerNumber,
                        AppliedValue = value,
                        EntityTypeName = displayName ?? entityTypeName,
                        OriginalClassName = entityTypeName,
                        HasDisplayNameMapping = hasMapping,
                        AppliedValueDisplay = FormatDisplayValue(value)
                    });
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Failed to get applied entities: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// The first pass is scaled into 0–0.25. The remaining 0.75 is split evenly across the
        /// maxRetries attempts, and each attempt spends half its slice re-applying values and half
        /// validating. Failed or TimedOut results return at once.
        /// </summary>
        public async Task<EntityComparisonResult> ValidateWithRetryAsync(
            SessionDevice sessionDevice,
            IDevice device,
            Action<double> progressCallback,
            Action<int, int> retryCallback,
            SessionValidationOptions options,
            int maxRetries = 3)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            // Scaling by 0.25 means ValidateAsync's own 1.0 is reported as 0.25.
            var result = await ValidateAsync(sessionDevice, device, p => progressCallback(p * 0.25), options);

            if (result.Status == ComparisonStatus.TimedOut || result.Status == ComparisonStatus.Failed)
            {
                return result;
            }

            int retryAttempt = 0;
            // The loop stops when no mismatches remain, when the attempts reach maxRetries, or
            // when a pass fails. With maxRetries at 0 or below it never runs, and the first result
            // is returned with progress 1.0.
            while (result.Mismatches.Any() && retryAttempt < maxRetries)
            {
                // Checked before each attempt; the last result is returned with its status changed
                // to TimedOut and marked as disconnected.
                if (!device.IsConnected())
                {
                    return result.With(
                        statusMessage: "Device disconnected during validation",
                        status: ComparisonStatus.TimedOut,
                        isDisconnected: true);
                }

                // The callback receives the one-based attempt number and the mismatch count from
                // the previous pass before any value is re-applied.
                retryCallback(++retryAttempt, result.MismatchCount);

                var mismatches = result.Mismatches;
                int reappliedCount = 0;

                foreach (var mismatch in mismatches)
                {
                    // Found by linear search; the first session entity and the first device entity
                    // with the mismatch's triple are used.
                    var sessionEntity = sessionDevice.DeviceState.AllEntities.FirstOrDefault(
                        e => e.ObjectNumber == mismatch.ObjectNumber &&
                             e.MethodNumber == mismatch.MethodNumber &&
                             e.LayerNumber == mismatch.LayerNumber);

                    var deviceEntity = device.Layout.AllEntities.FirstOrDefault(
                        e => e.ObjectNumber == mismatch.ObjectNumber &&
                             e.MethodNumber == mismatch.MethodNumber &&
                             e.LayerNumber == mismatch.LayerNumber);

                    if (sessionEntity != null && deviceEntity != null)
                    {
                        try
                        {
                            // Both Value properties come from the shared cache. The session value
                            // is written onto the device entity through its setter; null session
                            // values are skipped and not counted as re-applied.
                            var sourceValueProp = _valuePropertyCache.GetOrAdd(sessionEntity.GetType(), t => t.GetProperty("Value"));
                            var destValueProp = _valuePropertyCache.GetOrAdd(deviceEntity.GetType(), t => t.GetProperty("Value"));
                            var sourceValue = sourceValueProp.GetValue(sessionEntity);

                            if (sourceValue != null)
                            {
                                // A shorter session string is padded with spaces to the device
                                // string's length, so "Mic" against a 12-character value becomes
                                // "Mic" followed by nine spaces, which ValuesEqual still treats as
                                // equal to "Mic".
                                if (sourceValue is string srcStr)
                                {
                                    var destValue = destValueProp.GetValue(deviceEntity);
                                    if (destValue is string dstStr && srcStr.Length < dstStr.Length)
                                    {
                                        sourceValue = srcStr.PadRight(dstStr.Length);
                                    }
                                }

                                destValueProp.SetValue(deviceEntity, sourceValue);
                                reappliedCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one entity is written to debug output, and the loop
                            // moves on to the next mismatch.
                            Debug.WriteLine($"SessionValidationService: Failed to re-apply entity (Obj:{mismatch.ObjectNumber}, Method:{mismatch.MethodNumber}, Layer:{mismatch.LayerNumber}): {ex.Message}");
                        }
                    }

                    // With maxRetries 3, each attempt's slice is 0.25 wide. Attempt 1 spans
                    // 0.25–0.5 and re-applies within 0.25–0.375, so 2 of 4 re-applied gives 0.25 +
                    // 0.5 × 0.125 = 0.3125.
                    var retryPhaseStart = 0.25 + ((retryAttempt - 1) * (0.75 / maxRetries));
                    var retryPhaseEnd = retryPhaseStart + (0.75 / maxRetries);
                    var reapplyProgress = retryPhaseStart + ((double)reappliedCount / mismatches.Count * ((retryPhaseEnd - retryPhaseStart) * 0.5));
                    progressCallback(System.Math.Min(reapplyProgress, 1.0));
                }

                // The validation half of attempt 1 with maxRetries 3 spans 0.375–0.5, so
                // ValidateAsync's 0.6 is reported as 0.375 + 0.6 × 0.125 = 0.45.
                var validatePhaseStart = 0.25 + ((retryAttempt - 1) * (0.75 / maxRetries)) + ((0.75 / maxRetries) * 0.5);
                var validatePhaseEnd = 0.25 + (retryAttempt * (0.75 / maxRetries));

                result = await ValidateAsync(sessionDevice, device, 
                    p => {
                        var progress = validatePhaseStart + (p * (validatePhaseEnd - validatePhaseStart));
                        progressCallback(System.Math.Min(progress, 1.0));
                    },
                    options);

                // A pass that fails or times out is returned as it is, without the retry-count
                // message.
                if (result.Status == ComparisonStatus.TimedOut || result.Status == ComparisonStatus.Failed)
                {
                    return result;
                }

                if (!result.Mismatches.Any())
                {
                    break;
                }
            }

            progressCallback(1.0);

            // The message changes only when at least one retry ran; for example, "2 values differ
            // after 3 retry attempt(s)". The status stays as the last ValidateAsync set it.
            if (retryAttempt > 0)
            {
                result = result.With(statusMessage: result.Mismatches.Any()
                    ? $"{result.MismatchCount} values differ after {retryAttempt} retry attempt(s)"
                    : $"All values match after {retryAttempt} retry attempt(s)");
            }

            return result;
        }
    }
}
