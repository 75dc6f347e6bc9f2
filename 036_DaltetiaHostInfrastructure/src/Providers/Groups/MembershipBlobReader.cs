/*
 * Finds the device's controller data entity among its uncategorized layout entities and decodes
 * its blob into a membership byte for each group.
 */
using System.Linq;

using Daltetia.Data;
using Daltetia.Groups.Core;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    internal static class MembershipBlobReader
    {
        public static ControllerData? Find(IDevice device)
            => device?.Layout?.UncategorizedEntities?.OfType<ControllerData>().SingleOrDefault();

        public static bool TryRead(IDevice device, out System.Collections.Immutable.ImmutableDictionary<GroupId, byte> bits)
        {
            var blob = Find(device)?.Value;
            // Any blob that is missing or not exactly 64 bytes long gives an empty map and false.
            if (blob is null || blob.Length != 64)
            {
                bits = System.Collections.Immutable.ImmutableDictionary<GroupId, byte>.Empty;
                return false;
            }

            bits = MembershipBlob.Decode(blob);
            return true;
        }
    }
}
