/*
 * Holds one alarm's number, level and description as a mutable record; the constructor defaults
 * are number 0, AlarmLevel.None and an empty description.
 */
namespace Daltetia.StackLib
{
    public sealed class AlarmInfo
    {
        public AlarmInfo(ushort number = 0, AlarmLevel level = AlarmLevel.None, string description = "")
        {
            Number = number;
            Level = level;
            Description = description;
        }

        public string Description { set; get; }
        public AlarmLevel Level { set; get; }
        public ushort Number { set; get; }
    }
}
