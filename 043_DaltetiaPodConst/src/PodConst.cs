/*
 * Groups shared limits and fixed values as compile-time constants, plus a discovery enumeration
 * whose default is None.
 */
namespace Daltetia.PodConst
{
    public static class PodConst
    {
        public const int DeviceGroupsMax = 16;
        public  const int GainValueAPF = -3040;
        public const int MaxModulePanels = 4;
        public const short LogZeroMilliseconds = -8004;
    }
    public enum DiscoveryTypes
    {
        None = 0,
        Normal = 1,
        Extended = 2
    }
}
