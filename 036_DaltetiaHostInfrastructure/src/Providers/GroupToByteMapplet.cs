/*
 * Pairs one group number with one byte index; unlike the event-data classes, both values stay
 * settable after construction.
 */
namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupToByteMapplet
    {
        public int GroupNo { get; set; }

        public int ByteIndex { get; set; }

        public GroupToByteMapplet(
            int groupNo,
            int byteIndex)
        {
            GroupNo = groupNo;
            ByteIndex = byteIndex;
        }
    }
}
