/*
 * Constants for preset slot numbers, which run from 1 to 50, with zero meaning an unassigned slot.
 */
namespace Daltetia.Branding
{
    public static class DevicePresetMetaData
    {
        public const int FirstSlotIndex = 1;
        public const int LastSlotIndex = 50;
        public const int SlotCount = 50;
        public const int UnassignedSlotNumber = 0;
    }
}
