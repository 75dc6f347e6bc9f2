/*
 * Caches built device default models per model number, interface number and Dante flag, and evicts
 * entries left unused for a set time. Fetch builds a missing entry through the device model
 * factory and the initialiser, then pushes its expiry forward. A timer runs CommenceEvictions to
 * drop expired entries. Both paths take _gate and stop the timer while they work, then re-arm it
 * for when the latest-expiring entry is due. An empty cache leaves the timer idle until the next
 * Fetch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Prism.Events;
using Daltetia.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Export(typeof(IDefaultDeviceValuesProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DefaultDeviceValuesCacheProvider : IDefaultDeviceValuesProvider
    {
        private readonly ExportFactory<IDeviceModelFactory> _deviceModelFactory;
        private readonly ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;
        private readonly CacheConfiguration _config;
        private readonly IEventAggregator _eva;
        /// <summary>
        /// Keyed by FormatKey output. Each Tenure pairs built values with their expiry time.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tenure> _cache;
        private readonly object _gate;
        private readonly Timer _landlord;

        [ImportingConstructor]
        public DefaultDeviceValuesCacheProvider(ExportFactory<IDeviceModelFactory> deviceModelFactory,
            ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider, IEventAggregator eva)
        {
            _eva = eva;
            _cache = new ConcurrentDictionary<string, Tenure>();
            _deviceModelFactory = deviceModelFactory;
            _initializerProvider = initializerProvider;

            _config = new CacheConfiguration();
            _gate = new object();
            // The first scan runs after DueTime and later ones every ScanPeriodSecond, until
            // PatrolOff or PatrolOn reschedules the timer.
            _landlord = new Timer(_ => CommenceEvictions(), null, _config.DueTime, _config.ScanPeriodSecond);
        }

        internal void CommenceEvictions()
        {
            // Skips this run instead of waiting when Fetch or another scan holds the gate. The
            // holder's PatrolOn re-arms the timer afterwards.
            if (!Monitor.TryEnter(_gate))
            {
                return;
            }

            PatrolOff();
            try
            {
                // Removes entries whose expiry is before now. An entry touched by Fetch moments
                // earlier carries a later expiry and stays.
                var expired = _cache.Where(i => i.Value.ExpirationTime < DateTime.Now);
                foreach (var item in expired)
                {
                    Tenure poped;
                    _cache.TryRemove(item.Key, out poped);
                }
            }
            catch (Exception err)
            {
                // Scan failures are published as an exception event instead of escaping the timer
                // callback.
                _eva.GetEvent<InsertExceptionEvent>()
                    .Publish(new LogExceptionInfo {Exception = err, Title = "Default values Scavenger failed"});
            }
            finally
            {
                PatrolOn();
                Monitor.Exit(_gate);
            }
        }

        private void PatrolOn()
        {
            // With no entries left, the timer stays stopped.
            if (!_cache.Any())
                return;
            // Targets the latest expiry: entries expiring 20 s and 50 s from now give a due time
            // of 50 s. A time already past is clamped to zero, so the scan fires at once.
            var lastExpiration = _cache.Max(i => i.Value.ExpirationTime);
            var due = lastExpiration.Subtract(DateTime.Now);
            _landlord.Change(due < TimeSpan.Zero ? TimeSpan.Zero : due, _config.ScanPeriodSecond);
        }

        private void PatrolOff()
        {
            // Passing -1 for both due time and period disables the timer.
            _landlord.Change(-1, -1);
        }

        public string FormatKey(int modelNumber, int interfaceNumber, bool danteCardInstalled)
        {
            // Example: 10, 2, true gives "10-2-True".
            return string.Format("{0}-{1}-{2}", modelNumber, interfaceNumber, danteCardInstalled);
        }

        private DeviceInitialValues Create(int modelNumber, int interfaceNumber, bool danteCardInstalled)
        {
            using (var model = _deviceModelFactory.CreateExport())
            {
                using (var initializer = _initializerProvider.CreateExport())
                {
                    // The model is created first so the initialiser can fill defaults into its
                    // entities. The factory exports are disposed on return, while the returned
                    // values keep the model.
                    var deviceModel = model.Value.Create(modelNumber, interfaceNumber, danteCardInstalled);
                    initializer.Value.Parse(modelNumber, interfaceNumber, deviceModel.AllEntities);
                    return new DeviceInitialValues(deviceModel);
                }
            }
        }


        public IDefaultDeviceValues Fetch(int modelNumber, int interfaceNumber, bool danteCardInstalled)
        {
            IDefaultDeviceValues result;
            lock (_gate)
            {
                PatrolOff();
                try
                {
                    var key = FormatKey(modelNumber, interfaceNumber, danteCardInstalled);
                    // A miss builds the values while holding the gate and stamps them with an
                    // expiry ExtensionTimeSecond ahead.
                    var hit = _cache.GetOrAdd(key, k =>
                    {
                        var values = Create(modelNumber, interfaceNumber, danteCardInstalled);
                        return new Tenure(values, DateTime.Now.AddSeconds(_config.ExtensionTimeSecond));
                    });
                    // Every hit, new or old, restarts the stay, so an entry expires only after
                    // ExtensionTimeSecond passes without a Fetch for its key.
                    hit.ExtendStay(_config.ExtensionTimeSecond);
                    result = hit.Values;
                }
                catch (Exception err)
                {
                    // Any build or lookup failure is rethrown with the key fields in the message.
                    // The finally block still re-arms the timer.
                    throw new InvalidOperationException(
                        string.Format("Fetch default values for {0} {1} {2}", modelNumber, interfaceNumber,
                            danteCardInstalled), err);
                }
                finally
                {
                    PatrolOn();
                }
            }
            return result;
        }

        public IDefaultDeviceValues FetchDefault()
        {
            // Uses one fixed model, interface and Dante combination as the default.
            return Fetch(3548, 2, true);
        }
        [DebuggerDisplay(("{DebugInfo}"))]
        private sealed class DeviceInitialValues : IDefaultDeviceValues
        {
            private readonly IDeviceModelLayout _deviceModel;

            public string DebugInfo => string.Format("{0} {1} {2} [{3}]", _deviceModel.InterfaceInfo.ModelNumber,
                _deviceModel.InterfaceInfo.InterfaceNumber, _deviceModel.InterfaceInfo.Remarks,
                GetType().FullName);

            public DeviceInitialValues(IDeviceModelLayout deviceModel)
            {
                _deviceModel = deviceModel;
            }

            /// <summary>
            /// Returns the first entity of type T in model order. A missing match is rethrown with
            /// the type, model, interface and device name in the message.
            /// </summary>
            public T GetFirst<T>()
            {
                try
                {
                    return _deviceModel.AllEntities.OfType<T>().First();
                }
                catch (Exception err)
                {
                    throw new Exception(string.Format("No entity of type {0} found in the device model {1} interface {2} {3}",
                        typeof(T).Name, _deviceModel?.InterfaceInfo?.ModelNumber, _deviceModel?.InterfaceInfo?.InterfaceNumber,
                        _deviceModel?.DeviceName.Value), err);
                }
            }

            /// <summary>
            /// Materialises the matches into a list, so enumerating the result later does not
            /// re-run the filter.
            /// </summary>
            public IEnumerable<T> GetGarsanixTypeCollection<T>()
            {
                return _deviceModel.AllEntities.OfType<T>().ToList();
            }

            /// <summary>
            /// Single throws when no entity, or more than one entity, matches both numbers.
            /// </summary>
            public T GetSpecific<T>(uint methodNumber, uint objectNumber) where T : EntityBase
            {
                return _deviceModel.AllEntities.OfType<T>()
                    .Single(i => i.MethodNumber == methodNumber && i.ObjectNumber == objectNumber);
            }
        }

        [DebuggerDisplay(("{DebugInfo}"))]
        private sealed class Tenure
        {
            private readonly DeviceInitialValues _values;

            public Tenure(DeviceInitialValues values, DateTime expirationTime)
            {
                _values = values;
                ExpirationTime = expirationTime;
            }

            public DateTime ExpirationTime { get; private set; }

            /// <summary>
            /// Resets expiry from the current time rather than adding to the old expiry.
            /// </summary>
            public void ExtendStay(int seconds)
            {
                ExpirationTime = DateTime.Now.AddSeconds(seconds);
            }

            public IDefaultDeviceValues Values => _values;

            public string DebugInfo
            {
                get { return string.Format("{0} Expires: {1} [{2}]", _values.DebugInfo, ExpirationTime, GetType().FullName); }
            }
        }

        [DebuggerDisplay(("{DebugInfo}"))]
        internal sealed class CacheConfiguration
        {
            public int ExtensionTimeSecond { get; }

            public TimeSpan ScanPeriodSecond { get; }

            public TimeSpan DueTime { get; }

            public string DebugInfo => string.Format("Extension Time: {0} secs,  Scan Period:{1}secs Due Time: {2}secs [{3}]",
                ExtensionTimeSecond, ScanPeriodSecond, DueTime, GetType().FullName);

            /// <summary>
            /// With a debugger attached, entries live 10 s, scans run every 5 s and the first comes
            /// after 10 s. Otherwise the values are 60 s, 30 s and 30 s. The scan period is always
            /// half the extension time.
            /// </summary>
            public CacheConfiguration()
            {
                if (Debugger.IsAttached)
                {
                    ExtensionTimeSecond = 10;
                    ScanPeriodSecond = new TimeSpan(0, 0, ExtensionTimeSecond/2);
                    DueTime = new TimeSpan(0, 0, 10);
                }
                else
                {
                    ExtensionTimeSecond = 60;
                    ScanPeriodSecond = new TimeSpan(0, 0, ExtensionTimeSecond/2);
                    DueTime = new TimeSpan(0, 0, 30);
                }
            }
        }
    }
}
