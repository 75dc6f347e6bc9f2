/*
 * Stores and reads which virtual devices a user has configured and selected, kept as one document
 * in the shared connection's selection collection. Fetch converts that document's items under the
 * read lock. Update and MakeSelected take the write lock, load or create the document through
 * FetchUserSettings, change or add one item, and write the whole document back. Update matches
 * items by model, interface and brand; MakeSelected matches by model and interface only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IVirtualDeviceConfigurationSessionProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed internal class VirtualDeviceConfigSessionLiteDbProvider:IVirtualDeviceConfigurationSessionProvider
    {
        [Import]
        internal UserCentricConn Connection;

        public IEnumerable<IVirtualDeviceConfigurationState> Fetch()
        {
            // The read lock admits concurrent readers and keeps writers out until finally releases
            // it.
            Connection.Lock.EnterReadLock();
            try
            {
                var settings = this.Connection.UserVirtualDeviceSelectionState.FindAll();

                // Only the first document is used, and an empty list is returned when there is
                // none. ToList builds the results before the lock is released.
                if (settings.Any())
                    return settings.First().Items.Select(Convert).ToList();
                else return new List<IVirtualDeviceConfigurationState>();
            }
            finally
            {
                Connection.Lock.ExitReadLock();
            }
        

        }

       /// <summary>
       /// LastSelectedOn is the first timestamp, which MakeSelected keeps as the newest. An item
       /// with no timestamps makes First throw.
       /// </summary>
       internal VirtualDeviceSelectionStateResult Convert(VirtualDeviceSelectionStateLiteDb item)
        {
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

        /// <summary>
        /// Returns the first settings document, or inserts and returns an empty one when none
        /// exists. It takes no lock itself, and because it may insert, callers hold the write lock.
        /// </summary>
        internal UserVirtualDeviceSelectionStateLiteDb FetchUserSettings()
        {
            var settings = this.Connection.UserVirtualDeviceSelectionState.FindAll();

            if (settings.Any())
                return settings.First();


            var selectedItems = new UserVirtualDeviceSelectionStateLiteDb { Items = new List<VirtualDeviceSelectionStateLiteDb>() };

             this.Connection.UserVirtualDeviceSelectionState.Insert(selectedItems);

            return selectedItems;
            

        }

     

        public void Update(int modelNo, int interfaceNo,
                           bool isDanteSelected, int addOnDbugStartup, string brandId)
        {

            Connection.Lock.EnterWriteLock();
            try
            {
                var selectedItems = FetchUserSettings();

                // Brand is part of the key here, so the same model and interface under two brands
                // are stored as separate items.
                var itemToUpdate =
                    selectedItems.Items.FirstOrDefault(i => i.ModelNo == modelNo && i.InterfaceNo == interfaceNo && i.BrandId == brandId);

                if (itemToUpdate == null)
                {
                    // A new item starts with a count of one and a single timestamp for now.
                    var vdeviceConfig = new VirtualDeviceSelectionStateLiteDb
                    {
                        AddOnDbugStartup = addOnDbugStartup,
                        InterfaceNo = interfaceNo,
                        ModelNo = modelNo,
                        IsDanteSelected = isDanteSelected,
                        BrandId = brandId,
                        SelectionHistory = new SelectionHistory
                        {
                            Counter = 1,
                            TimeStamps = new List<DateTime>
                            {
                                DateTime.Now
                            }
                        }
                    };

                    selectedItems.Items.Add(vdeviceConfig);
                }
                else
                {
                    // An existing item keeps its selection history; only these two values change.
                    itemToUpdate.IsDanteSelected = isDanteSelected;
                    itemToUpdate.AddOnDbugStartup = addOnDbugStartup;
                }
                // Writes back the whole document, including any item just added.
                this.Connection.UserVirtualDeviceSelectionState.Update(selectedItems);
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
                var selectedItems = FetchUserSettings();

                // Brand is not compared here, so the first item with this model and interface is
                // chosen whatever its brand.
                var itemToUpdate =
                    selectedItems.Items.FirstOrDefault(i => i.ModelNo == modelNo && i.InterfaceNo == interfaceNo);

                if (itemToUpdate == null)
                {
                    // Items created here have no BrandId set, and their flags are off and their
                    // startup value is zero.
                    itemToUpdate = new VirtualDeviceSelectionStateLiteDb
                    {
                        AddOnDbugStartup = 0,
                        InterfaceNo = interfaceNo,
                        ModelNo = modelNo,
                        IsDanteSelected = false,
                        SelectionHistory = new SelectionHistory
                        {
                            Counter = 1,
                            TimeStamps = new List<DateTime>
                            {
                                DateTime.Now
                            }
                        }
                    };


                    selectedItems.Items.Add(itemToUpdate);
                }
                else
                {
                    // Counter keeps the total number of selections, while TimeStamps holds the
                    // times newest first.
                    itemToUpdate.SelectionHistory.Counter++;
                    itemToUpdate.SelectionHistory.TimeStamps.Insert(0, DateTime.Now);
                    // Caps the history. With 99 stamps, the new one makes 100 and the list is cut
                    // to the 99 newest, so it holds at most 99 after each call.
                    if (itemToUpdate.SelectionHistory.TimeStamps.Count >= 100)
                    {
                        itemToUpdate.SelectionHistory.TimeStamps = itemToUpdate.SelectionHistory.TimeStamps.Take(99)
                            .ToList();
                    }
                }
                this.Connection.UserVirtualDeviceSelectionState.Update(selectedItems);
            }
            finally
            {
                Connection.Lock.ExitWriteLock();
            }
        }
            
    }
}
