using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Daltetia.FullMode.Module.DdnProviders
{
    /// <summary>
    /// Data loaded from a device definition file (DDN file):
    /// file metadata, password, and objects with their methods.
    /// </summary>
    internal sealed class DdnFileData
    {
        // Caching for frequently accessed values to avoid repeated dictionary lookups
        private string _cachedDeviceName;
        private string _cachedModelName;
        /// <summary>
        /// Separate flags, not null checks, record whether a name has been computed. ClearCache
        /// resets both.
        /// </summary>
        private bool _deviceNameCached;
        private bool _modelNameCached;

        /// <summary>
        /// File password (decrypted by XORing with 0xFF and trimming at first null terminator).
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Device model number from file info.
        /// </summary>
        public int ModelNumber { get; set; }

        /// <summary>
        /// Panel type identifier from file info.
        /// </summary>
        public ushort PanelType { get; set; }

        /// <summary>
        /// File format version of the DDN file itself.
        /// </summary>
        public ushort FileVersion { get; set; }

        /// <summary>
        /// Application version string that created this DDN file.
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Device version number from file info.
        /// </summary>
        public int DeviceVersion { get; set; }

        /// <summary>
        /// Gets the device name stored in object 1, method 7.
        /// Results are cached after first call to avoid repeated navigation of nested dictionaries.
        /// </summary>
        public string GetDeviceName()
        {
            // The cache does not track Objects. After Objects is replaced or edited, ClearCache
            // must be called or the old name is returned.
            if (_deviceNameCached)
                return _cachedDeviceName;

            _cachedDeviceName = ExtractDeviceName();
            _deviceNameCached = true;
            return _cachedDeviceName;
        }

        /// <summary>
        /// Gets the model name stored in object 1, method 2, or "Model {ModelNumber}" if absent.
        /// Results are cached after first call to avoid repeated navigation of nested dictionaries.
        /// </summary>
        public string GetModelName()
        {
            if (_modelNameCached)
                return _cachedModelName;

            _cachedModelName = ExtractModelName();
            _modelNameCached = true;
            return _cachedModelName;
        }

        private string ExtractDeviceName()
        {
            if (Objects == null)
                return "Unknown Device";

            if (Objects.TryGetValue(1, out var displayPage))
            {
                if (displayPage?.Methods != null && displayPage.Methods.TryGetValue(7, out var method))
                {
                    // An empty string from a blob that starts with a zero byte is returned as is.
                    // Only a missing method or a null or empty blob falls back to "Unknown
                    // Device".
                    return ExtractStringFromBlob(method?.Blob) ?? "Unknown Device";
                }
            }
            return "Unknown Device";
        }

        private string ExtractModelName()
        {
            if (Objects == null)
                return $"Model {ModelNumber}";

            if (Objects.TryGetValue(1, out var displayPage))
            {
                if (displayPage?.Methods != null && displayPage.Methods.TryGetValue(2, out var method))
                {
                    // Unlike the device name, an empty or whitespace result falls back here, e.g.
                    // to "Model 12".
                    string result = ExtractStringFromBlob(method?.Blob);
                    if (!string.IsNullOrWhiteSpace(result))
                        return result;
                }
            }
            return $"Model {ModelNumber}";
        }

        private string ExtractStringFromBlob(byte[] blob)
        {
            if (blob == null || blob.Length == 0)
                return null;

            // Text ends at the first zero byte, or at the end if there is none. For example,
            // {0x41, 0x42, 0x00, 0x43} gives "AB".
            int nullIndex = Array.IndexOf(blob, (byte)0);
            if (nullIndex == -1)
                nullIndex = blob.Length;

            if (nullIndex == 0)
                return string.Empty;

            // ASCII decoding turns any byte above 0x7F into '?'.
            return Encoding.ASCII.GetString(blob, 0, nullIndex);
        }

        /// <summary>
        /// Gets a specific method by object number and method index,
        /// or null if either lookup fails.
        /// </summary>
        public DdnMethod GetMethod(int objectNumber, int methodIndex)
        {
            DdnObject obj = null;
            DdnMethod method = null;
            // Both locals start as null so a miss at either level returns null. `== true` turns
            // the bool? from the null-conditional chain into false when Objects or Methods is
            // null.
            if (Objects?.TryGetValue(objectNumber, out obj) == true &&
                obj?.Methods?.TryGetValue(methodIndex, out method) == true)
            {
                return method;
            }
            return null;
        }

        /// <summary>
        /// Checks if an object exists in the loaded file.
        /// Returns false if Objects dictionary is null or doesn't contain the key.
        /// </summary>
        public bool HasObject(int objectNumber)
        {
            return Objects?.ContainsKey(objectNumber) ?? false;
        }

        /// <summary>
        /// Gets total object count in the loaded file (for diagnostics).
        /// </summary>
        public int ObjectCount => Objects?.Count ?? 0;

        /// <summary>
        /// Gets total method count across all objects (for diagnostics).
        /// </summary>
        public int TotalMethodCount
        {
            get
            {
                if (Objects == null) return 0;

                int count = 0;
                foreach (var obj in Objects.Values)
                {
                    // Null objects and null method dictionaries count as zero.
                    count += obj?.Methods?.Count ?? 0;
                }
                return count;
            }
        }

        /// <summary>
        /// Clears the cached device and model names.
        /// Call this if the Objects dictionary has been modified and you need fresh results.
        /// </summary>
        public void ClearCache()
        {
            _deviceNameCached = false;
            _modelNameCached = false;
            _cachedDeviceName = null;
            _cachedModelName = null;
        }

        /// <summary>
        /// Objects in the DDN file, keyed by object number.
        /// Each object holds its methods keyed by method index.
        /// </summary>
        public Dictionary<int, DdnObject> Objects { get; set; } = new Dictionary<int, DdnObject>();
    }
}
