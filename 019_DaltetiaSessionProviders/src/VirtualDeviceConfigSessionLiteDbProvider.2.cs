/*
 * Reads and updates the saved virtual device selections through the shared LiteDB connection. All
 * entries live in one record, which FetchUserSettings loads or creates. Fetch converts them under
 * the connection's read lock, while Update and MakeSelected change that record under the write
 * lock and then write it back whole. Update matches entries on model, interface and brand;
 * MakeSelected matches only model and interface.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IVirtualDeviceConfigurationSessionProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VirtualDeviceConfigSessionLiteDbProvider : IVirtualDeviceConfigurationSessionProvider
    {
        #region Imports


        /// <summary>
        /// Shared connection; its Lock guards every read and write of the selection record.
        /// </summary>
        [Import] internal UserCentricConn Connection;

        #endregion

        #region IVirtualDeviceConfigurationSessionProvider Members

        public IEnumerable<IVirtualDeviceConfigurationState> Fetch()
        {
            Connection.Lock.EnterReadLock();
            try
            {
                var query = Connection.UserVirtualDeviceSelectionState.FindAll();
                // With no record yet, an empty list is returned rather than creating one, since
                // only a read lock is held.
                if (!query.Any()) return new List<IVirtualDeviceConfigurationState>();
                // Only the first record is read; FetchUserSettings keeps there being one.
                return query.First().Items.Select(Convert).ToList();
            }
            finally
            {
                Connection.Lock.ExitReadLock();
            }
        }

        // Could put this as a constructor parm. However, did not do that
        // because this is the only place/use case the conversion is needed.
        //
        internal VirtualDeviceSelectionStateResult Convert(VirtualDeviceSelectionStateLiteDb item)
        {
            // LastSelectedOn is the first timestamp, the newest one, because MakeSelected inserts
            // at index 0. Each entry needs a SelectionHistory with at least one time; both
            // creation paths seed one.
            return new VirtualDeviceSelectionStateResult
            {
                AddOnDbugStartup = item.AddOnDbugStartup,
                InterfaceNo = item.InterfaceNo,
                IsDanteSelected = item.IsDanteSelected,
                LastSelectedOn = item.SelectionHistory.TimeStamps.First(),
                ModelNo = item.ModelNo,
                BrandId = item.BrandId
            };
        }

        // Returns a 'live object' see FetchUserSettings() doc.
        //
        internal UserVirtualDeviceSelectionStateLiteDb FetchUserSettings()
        {
            // The returned record is edited in place by the callers and then saved with Update, so
            // it must be called while the write lock is held.
            var query = Connection.UserVirtualDeviceSelectionState.FindAll();
            if (query.Any()) return query.First();

            // The new record is inserted at once, so the later Update has a stored record to
            // replace.
            var result = new UserVirtualDeviceSelectionStateLiteDb { Items = new List<VirtualDeviceSelectionStateLiteDb>() };
            Connection.UserVirtualDeviceSelectionState.Insert(result);
            return result;
        }

        /// <summary>
        /// Adds an entry for this model, interface and brand with a history of one selection, or
        /// changes only the flags on an existing one. Its selection count and times stay as they
        /// were.
        /// </summary>
        public void Update(int modelNo, int interfaceNo, bool isDanteSelected, int addOnDbugStartup, string brandId)
        {
            Connection.Lock.EnterWriteLock();
            try
            {
                var userSettings = FetchUserSettings();
                var item = userSettings.Items.FirstOrDefault(i => i.ModelNo == modelNo && i.InterfaceNo == interfaceNo && i.BrandId == brandId);
                if (item == null)
                {
                    var newItem = new VirtualDeviceSelectionStateLiteDb
                    {
                        AddOnDbugStartup = addOnDbugStartup,
                        InterfaceNo = interfaceNo,
                        ModelNo = modelNo,
                        IsDanteSelected = isDanteSelected, 
                        BrandId = brandId,
                        SelectionHistory = new SelectionHistory
                        {
                            Counter = 1,
                            TimeStamps = new List<System.DateTime> { System.DateTime.Now }
                        }
                    };
                    userSettings.Items.Add(newItem);
                }
                else
                {
                    item.IsDanteSelected = isDanteSelected;
                    item.AddOnDbugStartup = addOnDbugStartup;
                }

                Connection.UserVirtualDeviceSelectionState.Update(userSettings);
            }
            finally
            {
                Connection.Lock.ExitWriteLock();
            }
        }

        public void MakeSelected(int modelNo, int interfaceNo)
        {
            Connection.Lock.EnterWriteLock();
            try
            {
                var userSettings = FetchUserSettings();
                // Brand is not part of this match, so with two brands for the same model and
                // interface the first entry found is the one updated.
                var item = userSettings.Items.FirstOrDefault(i => i.ModelNo == modelNo && i.InterfaceNo == interfaceNo);
                if (item == null)
                {
                    // A new entry made here has no BrandId set, so it stays null.
                    item = new VirtualDeviceSelectionStateLiteDb
                    {
                        AddOnDbugStartup = 0,
                        InterfaceNo = interfaceNo,
                        ModelNo = modelNo,
                        IsDanteSelected = false,
                        SelectionHistory = new SelectionHistory
                        {
                            Counter = 1,
                            TimeStamps = new List<System.DateTime> { System.DateTime.Now }
                        }
                    };
                    userSettings.Items.Add(item);
                }
                else
                {
                    // Counter keeps the full total, while the time list below is capped.
                    item.SelectionHistory.Counter++;
                    item.SelectionHistory.TimeStamps.Insert(0, System.DateTime.Now);
                    // The list is trimmed only after an insert reaches 100, so it holds at most
                    // 99: with 99 times, one more makes 100 and the oldest is dropped.
                    if (item.SelectionHistory.TimeStamps.Count >= 100)
                    {
                        item.SelectionHistory.TimeStamps = item.SelectionHistory.TimeStamps.Take(99).ToList();
                    }
                }

                Connection.UserVirtualDeviceSelectionState.Update(userSettings);
            }
            finally
            {
                Connection.Lock.ExitWriteLock();
            }
        }
        #endregion
    }
}
