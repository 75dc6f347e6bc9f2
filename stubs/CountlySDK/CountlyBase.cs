// Stand-in for the Countly Windows SDK (not served by NuGet here): keeps sessions, views and events in memory, sends nothing out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CountlySDK.CountlyCommon.Entities;
using CountlySDK.Entities;

namespace CountlySDK.CountlyCommon
{
    /// <summary>
    /// Shared state of the client: the settings given to Init, whether a session is open, and the list of
    /// what was recorded. Records are only kept while the client is initialised; Halt drops everything.
    /// </summary>
    public class CountlyBase
    {
        private static readonly object Sync = new object();
        private static readonly List<object> Records = new List<object>();
        private static CountlyConfig _config;
        private static bool _sessionOpen;

        public static bool IsInitialized
        {
            get { lock (Sync) return _config != null; }
        }

        public static bool IsSessionOpen
        {
            get { lock (Sync) return _sessionOpen; }
        }

        /// <summary>Events, views and exceptions recorded since Init, oldest first.</summary>
        public static IReadOnlyList<object> Recorded
        {
            get { lock (Sync) return Records.ToArray(); }
        }

        public static Task<bool> RecordEvent(string key, int count, Segmentation segmentation)
        {
            if (string.IsNullOrEmpty(key) || count < 1) return Task.FromResult(false);
            var maxValueSize = MaxValueSize();
            var pairs = (segmentation?.Items ?? new KeyValuePair<string, string>[0])
                .Select(p => new KeyValuePair<string, string>(p.Key, Truncate(p.Value, maxValueSize)))
                .ToList();
            return Task.FromResult(Record(new RecordedEvent(key, count, pairs)));
        }

        public static Task<bool> RecordException(string error, string stackTrace, Dictionary<string, string> customInfo, bool unhandled = false)
        {
            CountlyConfig config;
            lock (Sync) config = _config;
            if (config == null) return Task.FromResult(false);

            // The trace is cut to the configured number of lines, and each line to the configured length.
            IEnumerable<string> lines = (stackTrace ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (config.MaxStackTraceLinesPerThread > 0) lines = lines.Take(config.MaxStackTraceLinesPerThread);
            var trace = string.Join(Environment.NewLine, lines.Select(l => Truncate(l, config.MaxStackTraceLineLength)));

            var info = customInfo == null
                ? new Dictionary<string, string>()
                : customInfo.ToDictionary(p => p.Key, p => Truncate(p.Value, config.MaxValueSize));
            return Task.FromResult(Record(new RecordedException(error, trace, info, unhandled)));
        }

        /// <summary>Stops the client: forgets the settings, closes the session and drops what was recorded.</summary>
        public static void Halt()
        {
            lock (Sync)
            {
                _config = null;
                _sessionOpen = false;
                Records.Clear();
            }
        }

        protected static void Configure(CountlyConfig config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            lock (Sync) _config = config;
        }

        protected static void SetSession(bool open)
        {
            lock (Sync)
            {
                if (_config != null) _sessionOpen = open;
            }
        }

        /// <summary>Keeps the record when the client is initialised; false when it is not.</summary>
        protected static bool Record(object record)
        {
            lock (Sync)
            {
                if (_config == null) return false;
                Records.Add(record);
                return true;
            }
        }

        private static int MaxValueSize()
        {
            lock (Sync) return _config?.MaxValueSize ?? 0;
        }

        private static string Truncate(string value, int max) =>
            value != null && max > 0 && value.Length > max ? value.Substring(0, max) : value;
    }
}
