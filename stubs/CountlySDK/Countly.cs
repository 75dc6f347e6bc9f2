// Stand-in for the Countly Windows SDK (not served by NuGet here): keeps sessions, views and events in memory, sends nothing out.
using System.Collections.Generic;
using System.Threading.Tasks;
using CountlySDK.CountlyCommon;
using CountlySDK.CountlyCommon.Entities;
using CountlySDK.Entities;

namespace CountlySDK
{
    /// <summary>Key/value pairs that go with an event.</summary>
    public class Segmentation
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public void Add(string key, string value)
        {
            lock (_items) _items.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>The pairs in the order they were added.</summary>
        public IReadOnlyList<KeyValuePair<string, string>> Items
        {
            get { lock (_items) return _items.ToArray(); }
        }
    }

    /// <summary>The analytics client; nothing it records leaves the process.</summary>
    public class Countly : CountlyBase
    {
        public static Countly Instance { get; } = new Countly();

        private Countly()
        {
        }

        /// <summary>Takes the settings; recording starts after this.</summary>
        public Task Init(CountlyConfig config)
        {
            Configure(config);
            return Task.CompletedTask;
        }

        public Task SessionBegin()
        {
            SetSession(true);
            return Task.CompletedTask;
        }

        public Task SessionEnd()
        {
            SetSession(false);
            return Task.CompletedTask;
        }

        public Task<bool> RecordView(string name) => Task.FromResult(Record(new RecordedView(name)));
    }
}
