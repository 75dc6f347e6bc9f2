using System;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// accepts folder of slots to be provided indexes per device constraint
    /// </summary>
    public interface ISlotRenumberingProvider
    {
        /// <summary>
        /// sets indexes in the slots which can be applied on save of device to a device (some have arbitrary max_slot numbers up to 128, or 200
        /// while others are fixed like the nx4600 and 3500  some have a fixed 10 slots)
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="slotCount"></param>
        void Execute(Folder folder, Int32 slotCount);
    }
}
