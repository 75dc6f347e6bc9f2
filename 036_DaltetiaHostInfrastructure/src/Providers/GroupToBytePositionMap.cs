/*
 * Lists a fixed table of group-to-byte pairs as a sequence generated on demand. Each enumeration
 * of Mappings creates new mapplet objects, so editing one does not affect later enumerations.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Provides the mapping of device output groups
    /// to their corresponding bytes
    /// </summary>
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public sealed class GroupToBytePositionMap
    {
        /// <summary>
        /// GroupCount is a separate constant rather than a count of Mappings, so adding or removing
        /// a mapping requires updating it by hand.
        /// </summary>
        public static int GroupCount => 12;

        public IEnumerable<GroupToByteMapplet> Mappings
        {
            get
            {
                // Groups 1 through 12 map to byte indices 17 through 39, each two above the
                // previous one; for example, group 5 maps to 25.
                yield return new GroupToByteMapplet(01, 17);
                yield return new GroupToByteMapplet(02, 19);
                yield return new GroupToByteMapplet(03, 21);
                yield return new GroupToByteMapplet(04, 23);
                yield return new GroupToByteMapplet(05, 25);
                yield return new GroupToByteMapplet(06, 27);
                yield return new GroupToByteMapplet(07, 29);
                yield return new GroupToByteMapplet(08, 31);
                yield return new GroupToByteMapplet(09, 33);
                yield return new GroupToByteMapplet(10, 35);
                yield return new GroupToByteMapplet(11, 37);
                yield return new GroupToByteMapplet(12, 39);
            }
        }
    }
}
