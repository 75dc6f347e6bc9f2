using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Comparison;
using Daltetia.IO;
using CountlyAnalytics;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Validates session entity values against a connected device.
    /// Implements the session-catalog-driven validation flow:
    /// 1. Read parse metadata to identify DirectCopy members
    /// 2. Filter session entities by DirectCopy membership
    /// 3. Synchronize device entities from device using DirectCopy members only
    /// 4. Compare filtered session entities against device layout entities (O(1) lookup)
    /// </summary>
    [Export(typeof(ISessionValidationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SessionValidationProvider : ISessionValidationProvider
    {
        /// <summary>
        /// Upper bound handed to the synchroniser; its TimedOut event ends the wait with a Timeout
        /// result.
        /// </summary>
        private static readonly TimeSpan SyncTimeout = TimeSpan.FromSeconds(30);
        
        private IDeviceCloneArchiveParseMetadataProvider _metadataProvider;
        private IEntityDisplayNameProvider _displayNameProvider;
        private IEventAggregator _eventAggregator;

        // Cache PropertyInfo per type once to avoid per-entity reflection lookups
        private readonly ConcurrentDictionary<Type, PropertyInfo> _valuePropertyCache = new ConcurrentDictionary<Type, PropertyInfo>();

        [ImportingConstructor]
        public SessionValidationProvider(
            IDeviceCloneArchiveParseMetadataProvider metadataProvider,
            IEntityDisplayNameProvider displayNameProvider,
            IEventAggregator eva)
        {
            _metadataProvider = metadataProvider;
            _displayNameProvider = displayNameProvider;
            _eventAggregator = eva;
        }

        public async Task<EntityComparisonResult> ValidateAsync(
            SessionDevice sessionDevice,
            IDevice device,
            Action<double> progressCallback,
            SessionValidationOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            // The callback is invoked before the try block, so a null progressCallback throws to
            // the caller rather than becoming an Error result.
            progressCallback(0);
            try
            {
                // 1. Read parse metadata to get DirectCopy members
                var metadata = _metadataProvider.Fetch(device.DeviceInfo.ModelNo, device.DeviceInfo.InterfaceNo);

                // 2. Filter session entities by DirectCopy members (metadata-driven filtering)
                // 
                // Empty and placeholder/OFF values are excluded as well, so that
                // zero-value data is never compared against the hardware.
                var writableSessionEntities = sessionDevice.DeviceState.AllEntities
                    .Join(
                        metadata.DirectCopyMembers,
                        e => new { e.ObjectNumber, e.MethodNumber, e.LayerNumber },
                        m => new { m.ObjectNumber, m.MethodNumber, m.LayerNumber },
                        (e, m) => new { entity = e, member = m })
                    .Where(b => options.IsValidationRequired(b.entity))
                    .Select(b => b.entity)
                    .Where(e => {
                        var val = GetEntityValue(e);
                        return !IsEmptyValue(val) && !IsPlaceholderEntity(e, val);
                    })
                    .ToList();
                
                // Without a Dante card the device cannot hold Dante entities or values that depend
                // on them, so both are dropped before syncing and comparing.
                if (!device.DeviceInfo.IsDanteInstalled)
                {
                    writableSessionEntities.RemoveAll(SessionValidationOptions.IsDanteEntity);
                    writableSessionEntities.RemoveAll(SessionValidationOptions.HasDanteDependentValue);
                }

                // Build type instance counts for O(1) device-level entity lookup
                var typeInstanceCounts = writableSessionEntities
                    .GroupBy(e => e.GetType())
                    .ToDictionary(g => g.Key, g => g.Count());

                // Only sync entities that exist in the target device to avoid sync timeouts
                // (e.g. session has Dante enabled, but target device doesn't have Dante card installed)
                var deviceEntitiesToSync = device.Layout.AllEntities
                    .Join(
                        writableSessionEntities,
                        de => new { de.ObjectNumber, de.MethodNumber, de.LayerNumber },
                        se => new { se.ObjectNumber, se.MethodNumber, se.LayerNumber },
                        (de, se) => de)
                    .ToList();

                // 3. Synchronise only DirectCopy entities from device
                progressCallback(0.1);  // 10% after filtering phase

                if (device is IDeviceEntitiesSynchronizable syncableDevice)
                {
                    // This is checked before any handler is attached, so an already-disconnected
                    // device returns at once with isDisconnected set.
                    if (!device.IsConnected())
                    {
                        return new EntityComparisonResult(
                            ComparisonStatus.Failed,
                            "Device disconnected before validation could start",
                            null,
                            null,
                            0,
                            true);
                    }

                    var synchroniser = syncableDevice.CreateSynchroniser(
                        deviceEntitiesToSync,
                        SyncTimeout);

                    var tcs = new TaskCompletionSource<bool>();
                    // This is set only by the disconnect handler and chooses between the
                    // disconnect and timeout messages once the wait returns false.
                    bool disconnectedDuringSync = false;
                    
                    var disconnectedHandler = new EventHandler<DeviceDisconnectedEventArgs>((s, e) =>
                    {
                        disconnectedDuringSync = true;
                        // TrySetResult is used because disconnect, completion and timeout can each
                        // fire, in any order. The first one to fire decides the outcome and later
                        // calls do nothing.
                        tcs.TrySetResult(false);
                    });

                    var progressHandler = new EventHandler<EventArgs>((object s, EventArgs e) =>
                    {
                        // Map sync progress (0–100%) to 10%–60% of overall validation
                        double syncPhaseProgress = 0.1 + (synchroniser.Progress / 100.0) * 0.5;
                        progressCallback(syncPhaseProgress);
                    });

                    var completedHandler = new EventHandler<SynchronizationCompletedEventArgs>((object s, SynchronizationCompletedEventArgs e) =>
                        tcs.TrySetResult(true));

                    var timedOutHandler = new EventHandler<EventArgs>((object s, EventArgs e) =>
                        tcs.TrySetResult(false));

                    // All handlers are attached before Start so that an event raised as soon as
                    // the sync starts is not missed.
                    device.DeviceDisconnected += disconnectedHandler;
                    synchroniser.ProgressChanged += progressHandler;
                    synchroniser.Completed += completedHandler;
                    synchroniser.TimedOut += timedOutHandler;

                    try
                    {
                        synchroniser.Start();
                        // This waits until completion (true), or until timeout or disconnect
                        // (false). Nothing else completes the task.
                        bool syncSucceeded = await tcs.Task;
                        if (!syncSucceeded)
                        {
                            return new EntityComparisonResult(
                                ComparisonStatus.TimedOut,
                                disconnectedDuringSync
                                    ? "Device disconnected during validation"
                                    : "Device sync timed out while reading values",
                                null,
                                null,
                                0,
                                disconnectedDuringSync);
                        }
                    }
                    finally
                    {
                        // The handlers are detached on every path, including early returns and
                        // exceptions, so that a late event cannot reach the progress callback
                        // after validation has returned.
                        device.DeviceDisconnected -= disconnectedHandler;
                        synchroniser.ProgressChanged -= progressHandler;
                        synchroniser.Completed -= completedHandler;
                        synchroniser.TimedOut -= timedOutHandler;
                        (synchroniser as IDisposable)?.Dispose();
                    }
                }
                else
                {
                    // Devices that cannot synchronise entities are never compared, because
                    // comparing them would use stale layout values.
                    return new EntityComparisonResult(
                        ComparisonStatus.Failed,
                        "Device does not support entity synchronization");
                }

                // 4. Compare filtered session entities against device layout using O(1) dictionary lookup
                progressCallback(0.6);  // 60% after sync phase

                // ToDictionary throws if two layout entities share the same object/method/layer
                // key. The outer catch then turns that into an Error result.
                var deviceEntityLookup = device.Layout.AllEntities.ToDictionary(
                    d => (d.ObjectNumber, d.MethodNumber, d.LayerNumber));

                var allMismatches = new List<EntityValueMismatch>();
                int comparedCount = 0;
                int totalToCompare = writableSessionEntities.Count;

                foreach (var sessionEntity in writableSessionEntities)
                {
                    var deviceEntity = deviceEntityLookup.TryGetValue(
                        (sessionEntity.ObjectNumber, sessionEntity.MethodNumber, sessionEntity.LayerNumber), 
                        out var found) ? found : null;

                    if (deviceEntity != null)
                    {
                        var expectedValue = GetEntityValue(sessionEntity);
                        var actualValue = GetEntityValue(deviceEntity);

                        if (!ValuesEqual(expectedValue, actualValue))
                        {
                            var entityType = sessionEntity.GetType();
                            var entityTypeName = entityType.Name;

                            // Use instance count from GroupBy instead of reflection per entity
                            bool isDeviceLevel = typeInstanceCounts.TryGetValue(entityType, out var count) && count == 1;

                            // Resolve user-friendly display name via device context
                            string displayName = _displayNameProvider?.GetDisplayName(
                                entityTypeName,
                                sessionEntity.Index + 1,
                                isDeviceLevel);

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
                                EntityTypeName = displayName ?? entityTypeName, // Fallback to class name
                                CustomMessage = BuildCustomMismatchMessage(sessionEntity)
                            };
                            allMismatches.Add(mismatch);
                        }
                    }

                    comparedCount++;
                    if (totalToCompare > 0)
                    {
                        // Comparison runs from 60% to 100%. For example, after 5 of 20 entities
                        // the reported progress is 0.6 + 0.4 * 5 / 20 = 0.7. The guard prevents
                        // division by zero when nothing is left to compare.
                        double validationProgress = 0.6 + (0.4 * comparedCount / totalToCompare);
                        progressCallback(validationProgress);
                    }
                }

                if (allMismatches.Any())
                {
                    // Only the full, undeduplicated list is logged, so every differing FIR or
                    // snapshot entity appears in the log.
                    LogReconciliationFailures(device, allMismatches);
                }

                // The status is decided from the full list, while the message count comes from the
                // deduplicated list. As a result, "N values differ" can be smaller than the number
                // of mismatching entities.
                var displayMismatches = DedupeMismatches(allMismatches);

                // 5. Return result
                return new EntityComparisonResult(
                    allMismatches.Any() ? ComparisonStatus.PartialMatch : ComparisonStatus.Success,
                    displayMismatches.Any() ? $"{displayMismatches.Count} values differ" : "All values match",
                    allMismatches,
                    displayMismatches,
                    comparedCount);
            }
            catch (Exception ex)
            {
                // Any exception is published and returned as an Error result instead of being
                // rethrown, so callers must check Status.
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                    new LogExceptionInfo
                    {
                        Exception = ex,
                        Details = $"Unhandled exception during session validation: {ex.Message}",
                        Title = "Session validation failed"
                    });
                return new EntityComparisonResult(
                    ComparisonStatus.Failed,
                    "Validation stopped unexpectedly. Please try again, and contact Evtalin support if it keeps happening.");
            }
        }

        /// <summary>
        /// Returns true if the value is null or an empty byte array.
        /// </summary>
        private bool IsEmptyValue(object value)
        {
            if (value == null) return true;

            if (value is byte[] bytes && bytes.Length == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Detects generic default placeholder entities that represent the "OFF" state.
        /// These include FirLength = 0, FirLatency = 0, FirData = [0x00],
        /// and SnapData of all zeros.
        /// </summary>
        private bool IsPlaceholderEntity(EntityBase entity, object value)
        {
            // A FIR length or latency of zero means the block is off, so the entity is not
            // compared.
            if (entity is FirLength fl && fl.Value == 0) return true;
            if (entity is FirLatency fla && fla.Value == 0) return true;

            if (entity is FirData && value is byte[] firBytes)
                return firBytes.Length == 1 && firBytes[0] == 0x00;

            if (entity is SnapData && value is byte[] snapBytes)
                return snapBytes.Length > 0 && snapBytes.All(b => b == 0x00);

            return false;
        }

        /// <summary>
        /// Builds a user-friendly label for a mismatch so that mismatch rows can show
        /// a readable "what is mismatched" instead of a PropertyId tuple. This is gated
        /// by call sites (only set when a comparison is already determined to be a mismatch),
        /// so no semantic comparison is needed inside.
        /// </summary>
        private string BuildCustomMismatchMessage(EntityBase sessionEntity)
        {
            // Index is zero-based, while the label shows it one-based. For example, Index 1 gives
            // "FIR 2".
            var blockNumber = sessionEntity.Index + 1;

            // FIR data / lengths / latencies are reported per FIR block
            if (sessionEntity is FirData
                || sessionEntity is FirLength
                || sessionEntity is FirLatency)
                return $"FIR {blockNumber} may need review";

            // Snapshot data is reported per snapshot
            if (sessionEntity is SnapData)
                return $"Snapshot {blockNumber} may need review";

            // All other mismatch types have no custom message
            return null;
        }

        /// <summary>
        /// Collapses duplicate/aggregate failures that share the same custom message,
        /// keeping only the first occurrence. The full list is preserved separately
        /// on the result for diagnostics/logging.
        /// </summary>
        private List<EntityValueMismatch> DedupeMismatches(List<EntityValueMismatch> mismatches)
        {
            var result = new List<EntityValueMismatch>(mismatches.Count);
            var seenMessages = new HashSet<string>();
            foreach (var m in mismatches)
            {
                // Rows without a custom message are always kept, even when several look alike.
                if (!m.HasCustomMessage)
                {
                    result.Add(m);
                    continue;
                }
                // HashSet.Add returns false for a repeated message. For example, mismatches in FIR
                // 2 data, length and latency collapse into a single "FIR 2" row.
                if (seenMessages.Add(m.CustomMessage))
                    result.Add(m);
            }
            return result;
        }

        /// <summary>
        /// Gets the value of the entity's "Value" property.
        /// Caches PropertyInfo per type to avoid per-entity reflection lookups.
        /// </summary>
        private object GetEntityValue(EntityBase entity)
        {
            var valueProp = _valuePropertyCache.GetOrAdd(
                entity.GetType(), 
                t => t.GetProperty("Value"));
            
            // This returns null for a type with no Value property. Such entities are treated as
            // empty and filtered out before comparison.
            return valueProp?.GetValue(entity);
        }

        /// <summary>
        /// Compares two values with byte array support.
        /// </summary>
        private bool ValuesEqual(object expected, object actual)
        {
            if (expected == null && actual == null) return true;
            if (expected == null || actual == null) return false;

            // Byte array comparison
            if (expected is byte[] bytes1 && actual is byte[] bytes2)
            {
                if (bytes1.Length == bytes2.Length)
                    return bytes1.SequenceEqual(bytes2);
                
                // Arrays of different length are equal only when both hold nothing but zeros
                if (bytes1.All(b => b == 0) && bytes2.All(b => b == 0))
                    return true;

                return false;
            }

            // TrimEnd comparison for strings
            if (expected is string str1 && actual is string str2)
            {
                // Trailing whitespace is trimmed first, then trailing NULs, so "AB", "AB  " and
                // "AB\0\0" all compare equal.
                return str1.TrimEnd().TrimEnd('\0') == str2.TrimEnd().TrimEnd('\0');
            }

            // Boxed values compare by type as well as value, so an int 1 does not equal a long 1.
            return expected.Equals(actual);
        }

        private void LogReconciliationFailures(IDevice device, List<EntityValueMismatch> mismatches)
        {
            try
            {
                var deviceInfo = device?.DeviceInfo;
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"Device: {deviceInfo?.DeviceName ?? "Unknown"}");
                sb.AppendLine($"Model: {deviceInfo?.OemModelName ?? "Unknown"}");
                sb.AppendLine($"ModelNo: {deviceInfo?.ModelNo}");
                sb.AppendLine($"InterfaceNo: {deviceInfo?.InterfaceNo}");
                sb.AppendLine($"MismatchCount: {mismatches.Count}");
                sb.AppendLine("Mismatches:");

                // At most 50 mismatches are written out, which keeps a single log entry bounded.
                // The remainder is only counted.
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
                // A logging failure is reported and swallowed so that it never changes the
                // validation result.
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                    new LogExceptionInfo
                    {
                        Exception = ex,
                        Details = $"Failed to log reconciliation failures to Countly: {ex.Message}",
                        Title = "Failed to log reconciliation failures to Countly"
                    });
            }
        }

        private string FormatDisplayValue(object value)
        {
            if (value == null) return "(null)";
            // G6 keeps at most six significant digits, so 0.123456789 displays as 0.123457. Values
            // that differ only beyond that precision can show identical text.
            if (value is double doubleVal) return doubleVal.ToString("G6");
            if (value is float floatVal) return floatVal.ToString("G6");
            if (value is byte[] bytes)
                return $"[{bytes.Length} bytes]";
            return value.ToString();
        }
        
        private string FormatValueForLogging(object value)
        {
            if (value == null) return "(null)";
            if (value is byte[] bytes)
            {
                // Only the first 16 bytes are written out in hex, followed by "..." when the array
                // is longer.
                if (bytes.Length <= 16)
                    return $"byte[{bytes.Length}]: {BitConverter.ToString(bytes)}";
                else
                    return $"byte[{bytes.Length}]: {BitConverter.ToString(bytes, 0, 16)}...";
            }

            var str = value.ToString();
            if (str.Length > 100)
            {
                int end = 100;
                // If the cut would fall between a surrogate pair, it moves back one character, so
                // 99 characters are kept instead of splitting the pair.
                if (char.IsHighSurrogate(str[end - 1])) end--;
                return str.Substring(0, end) + "...";
            }

            return str;
        }

        /// <summary>
        /// Gets the list of entities that will be changed by applying a session.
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
                // Read parse metadata to get DirectCopy members
                var metadata = _metadataProvider.Fetch(device.DeviceInfo.ModelNo, device.DeviceInfo.InterfaceNo);

                // Filter session entities by DirectCopy membership WITH METADATA JOIN
                // Follow same filtering logic as ValidateAsync, excluding
                // empty and placeholder/OFF state entities
                var writableSessionEntities = sessionDevice.DeviceState.AllEntities
                    .Join(
                        metadata.DirectCopyMembers,
                        e => new { e.ObjectNumber, e.MethodNumber, e.LayerNumber },
                        m => new { m.ObjectNumber, m.MethodNumber, m.LayerNumber },
                        (e, m) => new { entity = e, member = m })
                    .Where(b => options.IsValidationRequired(b.entity))
                    .Select(b => b.entity)
                    .Where(e => {
                        var val = GetEntityValue(e);
                        return !IsEmptyValue(val) && !IsPlaceholderEntity(e, val);
                    })
                    .ToList();
                
                if (!device.DeviceInfo.IsDanteInstalled)
                {
                    writableSessionEntities.RemoveAll(SessionValidationOptions.IsDanteEntity);
                    writableSessionEntities.RemoveAll(SessionValidationOptions.HasDanteDependentValue);
                }

                // Build type instance counts for O(1) device-level entity lookup
                var typeInstanceCounts = writableSessionEntities
                    .GroupBy(e => e.GetType())
                    .ToDictionary(g => g.Key, g => g.Count());

                foreach (var entity in writableSessionEntities)
                {
                    var entityTypeName = entity.GetType().Name;
                    var entityType = entity.GetType();

                    // Use instance count from GroupBy instead of reflection per entity
                    bool isDeviceLevel = typeInstanceCounts.TryGetValue(entityType, out var count) && count == 1;
                    var displayName = _displayNameProvider?.GetDisplayName(
                        entityTypeName,
                        entity.Index + 1,
                        isDeviceLevel);

                    // Single property access to avoid redundant GetEntityValue calls
                    var entityValue = GetEntityValue(entity);

                    result.Add(new SessionEntityValue
                    {
                        ObjectNumber = entity.ObjectNumber,
                        MethodNumber = entity.MethodNumber,
                        LayerNumber = entity.LayerNumber,
                        AppliedValue = entityValue,
                        EntityTypeName = displayName ?? entityTypeName,
                        OriginalClassName = entityTypeName,
                        HasDisplayNameMapping = displayName != null,
                        AppliedValueDisplay = FormatDisplayValue(entityValue)
                    });
                }
            }
            catch (Exception ex)
            {
                 // On failure, the entities gathered so far are returned rather than an exception,
                 // so the list may be partial.
                 System.Diagnostics.Debug.WriteLine("Failed to get applied entities: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Validates session entities with automatic retry and re-apply on mismatch.
        /// If validation finds mismatches, it re-applies those entities and re-validates,
        /// up to maxRetries times. Both the re-apply and re-validation phases are driven
        /// by the progressCallback so the UI progress bar advances continuously.
        /// </summary>
        /// <param name="sessionDevice">The session device with entities to apply.</param>
        /// <param name="device">The target device.</param>
        /// <param name="progressCallback">Called with progress (0.0 to 1.0) for the entire validation+retry phase.</param>
        /// <param name="retryCallback">Called with retry attempt number and mismatch count when retries occur.</param>
        /// <param name="maxRetries">Maximum number of retry attempts (default 3).</param>
        /// <returns>The final EntityComparisonResult.</returns>
        public async Task<EntityComparisonResult> ValidateWithRetryAsync(
            SessionDevice sessionDevice,
            IDevice device,
            Action<double> progressCallback,
            Action<int, int> retryCallback,
            SessionValidationOptions options,
            int maxRetries = 3)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            // Initial validation (0% to 25% of total phase)
            var result = await ValidateAsync(sessionDevice, device, p => progressCallback(p * 0.25), options);

            // If validation can't produce a trustworthy comparison, return immediately.
            if (result.Status == ComparisonStatus.TimedOut || result.Status == ComparisonStatus.Failed)
            {
                return result;
            }

            int retryAttempt = 0;
            // The loop runs only while mismatches remain and fewer than maxRetries attempts have
            // been made. A maxRetries of 0 skips it entirely.
            while (result.Mismatches.Any() && retryAttempt < maxRetries)
            {
                // If the device disconnected between retry attempts, abort immediately.
                if (!device.IsConnected())
                {
                    // With keeps the last mismatches and changes only the status, message and
                    // disconnect flag.
                    return result.With(
                        status: ComparisonStatus.TimedOut,
                        statusMessage: "Device disconnected during validation",
                        isDisconnected: true);
                }

                retryAttempt++;
                retryCallback(retryAttempt, result.MismatchCount);

                // Re-apply session entities to device
                var mismatches = result.Mismatches;
                int reappliedCount = 0;

                foreach (var mismatch in mismatches)
                {
                    // Find the original session entity
                    var sessionEntity = sessionDevice.DeviceState.AllEntities.FirstOrDefault(e =>
                        e.ObjectNumber == mismatch.ObjectNumber &&
                        e.MethodNumber == mismatch.MethodNumber &&
                        e.LayerNumber == mismatch.LayerNumber);

                    // Find the target device entity
                    var deviceEntity = device.Layout.AllEntities.FirstOrDefault(e =>
                        e.ObjectNumber == mismatch.ObjectNumber &&
                        e.MethodNumber == mismatch.MethodNumber &&
                        e.LayerNumber == mismatch.LayerNumber);

                    if (sessionEntity != null && deviceEntity != null)
                    {
                        try
                        {
                            // Use cached PropertyInfo for both entities
                            var sourceValueProp = _valuePropertyCache.GetOrAdd(sessionEntity.GetType(), t => t.GetProperty("Value"));
                            var destValueProp = _valuePropertyCache.GetOrAdd(deviceEntity.GetType(), t => t.GetProperty("Value"));

                            // Get value from session entity
                            var sourceValue = sourceValueProp.GetValue(sessionEntity);

                            // Re-apply value to device entity
                            if (sourceValue != null)
                            {
                                if (sourceValue is string srcStr)
                                {
                                    var destValue = destValueProp.GetValue(deviceEntity);
                                    // A shorter string is padded with spaces to the device
                                    // string's length. ValuesEqual trims trailing whitespace, so
                                    // the padded value still matches the session value.
                                    if (destValue is string dstStr && srcStr.Length < dstStr.Length)
                                    {
                                        sourceValue = srcStr.PadRight(dstStr.Length);
                                    }
                                }

                                // Null session values are not written and are not counted as
                                // reapplied.
                                destValueProp.SetValue(deviceEntity, sourceValue);
                                reappliedCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure to write one entity is logged and skipped, so the
                            // remaining mismatches are still reapplied.
                            System.Diagnostics.Debug.WriteLine(
                                $"SessionValidationProvider: Failed to re-apply entity (Obj:{mismatch.ObjectNumber}, Method:{mismatch.MethodNumber}, Layer:{mismatch.LayerNumber}): {ex.Message}");
                        }
                    }

                    // Report re-apply progress: retry phase is 25%–100%, divided across max retries
                    // Each retry has a re-apply sub-phase (first half) and validate sub-phase (second half)
                    double retryPhaseStart = 0.25 + (retryAttempt - 1) * (0.75 / maxRetries);
                    double retryPhaseEnd = retryPhaseStart + (0.75 / maxRetries);
                    double reapplyProgress = retryPhaseStart + (reappliedCount / (double)mismatches.Count) * ((retryPhaseEnd - retryPhaseStart) * 0.5);
                    progressCallback(System.Math.Min(reapplyProgress, 1.0));
                }

                // Re-validate after re-applying, reporting validate sub-phase progress
                double validatePhaseStart = 0.25 + (retryAttempt - 1) * (0.75 / maxRetries) + (0.75 / maxRetries) * 0.5;
                double validatePhaseEnd = 0.25 + retryAttempt * (0.75 / maxRetries);
                result = await ValidateAsync(sessionDevice, device, p =>
                {
                    double progress = validatePhaseStart + p * (validatePhaseEnd - validatePhaseStart);
                    progressCallback(System.Math.Min(progress, 1.0));
                }, options);

                // If re-validation hit disconnect, sync timeout or an error, abort retries.
                if (result.Status == ComparisonStatus.TimedOut || result.Status == ComparisonStatus.Failed)
                {
                    return result;
                }

                if (!result.Mismatches.Any())
                {
                    break;
                }
            }

            // Final progress to 100%
            progressCallback(1.0);

            // The summary message is replaced only when at least one retry ran, so a first-pass
            // match keeps the message from ValidateAsync.
            if (retryAttempt > 0)
            {
                var retrySummary = result.Mismatches.Any()
                    ? $"{result.MismatchCount} values differ after {retryAttempt} retry attempt(s)"
                    : $"All values match after {retryAttempt} retry attempt(s)";

                result = result.With(statusMessage: retrySummary);
            }

            return result;
        }
    }
}
