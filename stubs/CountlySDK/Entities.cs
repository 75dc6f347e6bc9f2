// Stand-in for the Countly Windows SDK (not served by NuGet here): settings and the in-memory records; nothing is sent out.
using System.Collections.Generic;

namespace CountlySDK.Entities
{
    /// <summary>Settings handed to Countly.Init.</summary>
    public class CountlyConfig
    {
        public string serverUrl { get; set; }

        public string appKey { get; set; }

        public string appVersion { get; set; }

        /// <summary>Longest kept stack trace line; 0 keeps lines whole.</summary>
        public int MaxStackTraceLineLength { get; set; }

        /// <summary>Most stack trace lines kept; 0 keeps them all.</summary>
        public int MaxStackTraceLinesPerThread { get; set; }

        /// <summary>Longest kept segmentation value; 0 keeps values whole.</summary>
        public int MaxValueSize { get; set; }
    }
}

namespace CountlySDK.CountlyCommon.Entities
{
    /// <summary>An event as kept in memory.</summary>
    public class RecordedEvent
    {
        public RecordedEvent(string key, int count, IReadOnlyList<KeyValuePair<string, string>> segmentation)
        {
            Key = key;
            Count = count;
            Segmentation = segmentation;
        }

        public string Key { get; }

        public int Count { get; }

        public IReadOnlyList<KeyValuePair<string, string>> Segmentation { get; }
    }

    /// <summary>A view as kept in memory.</summary>
    public class RecordedView
    {
        public RecordedView(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>An exception report as kept in memory.</summary>
    public class RecordedException
    {
        public RecordedException(string error, string stackTrace, IReadOnlyDictionary<string, string> customInfo, bool unhandled)
        {
            Error = error;
            StackTrace = stackTrace;
            CustomInfo = customInfo;
            Unhandled = unhandled;
        }

        public string Error { get; }

        public string StackTrace { get; }

        public IReadOnlyDictionary<string, string> CustomInfo { get; }

        public bool Unhandled { get; }
    }
}
