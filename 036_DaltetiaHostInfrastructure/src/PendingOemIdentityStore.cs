using System.Collections.Concurrent;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Shared side-channel for the OEM/model identity captured during auto-detection,
    /// keyed by device handle. Each stored identity is consumed once.
    /// <para>
    /// The store is process-global and takes no part in logging.
    /// </para>
    /// </summary>
    public static class PendingOemIdentityStore
    {
        /// <summary>
        /// Remembers the identity for the given device; an all-empty identity is ignored.
        /// </summary>
        public static void Store(uint deviceHandle, string oemName, string modelName)
        {
            // The identity is skipped only when both names are blank. One blank name is still
            // stored.
            if (string.IsNullOrWhiteSpace(oemName) && string.IsNullOrWhiteSpace(modelName)) return;

            // A later detection for the same handle overwrites an earlier one that was never
            // consumed.
            _pending[deviceHandle] = new PendingOemIdentity(oemName, modelName);
        }

        /// <summary>
        /// True if an identity is pending for the given device and not yet consumed.
        /// </summary>
        public static bool HasPending(uint deviceHandle)
        {
            // This check is not atomic with TryConsume, so another thread can consume the identity
            // between the two calls.
            return _pending.ContainsKey(deviceHandle);
        }

        /// <summary>
        /// Consumes the pending identity for the given device (single-use).
        /// </summary>
        /// <returns>The identity, or null if none was pending.</returns>
        public static PendingOemIdentity TryConsume(uint deviceHandle)
        {
            PendingOemIdentity identity;
            // TryRemove makes consumption single-use even when several threads race for the same
            // handle.
            _pending.TryRemove(deviceHandle, out identity);
            return identity;
        }

        /// <summary>
        /// Drops any pending identity for the given device.
        /// </summary>
        public static void Clear(uint deviceHandle)
        {
            // Clearing a handle that has no identity does nothing.
            PendingOemIdentity ignore;
            _pending.TryRemove(deviceHandle, out ignore);
        }

        private static readonly ConcurrentDictionary<uint, PendingOemIdentity> _pending =
            new ConcurrentDictionary<uint, PendingOemIdentity>();
    }

    /// <summary>
    /// An OEM/model identity captured during auto-detection.
    /// </summary>
    public sealed class PendingOemIdentity
    {
        /// <summary>
        /// The OEM company name.
        /// </summary>
        public string OemName { get; }

        /// <summary>
        /// The OEM hardware/model identifier.
        /// </summary>
        public string ModelName { get; }

        public PendingOemIdentity(string oemName, string modelName)
        {
            OemName = oemName;
            ModelName = modelName;
        }
    }
}
