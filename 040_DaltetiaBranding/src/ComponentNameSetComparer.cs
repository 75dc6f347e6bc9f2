/*
 * Compares two name lists position by position, case-sensitively, over only the slots both lists
 * share, so extra names at the end of the longer list never count as a mismatch.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Branding
{
    public static class ComponentNameSetComparer
    {
        public static int CommonSlotCount(
            IList<string> deviceNames,
            IList<string> expectedNames)
        {
            // A null list counts as zero slots, so a null on either side makes HasMismatch return
            // false.
            int deviceCount = deviceNames != null ? deviceNames.Count : 0;
            int expectedCount = expectedNames != null ? expectedNames.Count : 0;
            return Math.Min(deviceCount, expectedCount);
        }

        public static bool HasMismatch(
            IList<string> deviceNames,
            IList<string> expectedNames)
        {
            int commonCount = CommonSlotCount(deviceNames, expectedNames);

            // For example, three device names against two expected names checks only indexes 0 and
            // 1.
            for (int i = 0; i < commonCount; i++)
            {
                if (!string.Equals(
                    deviceNames[i],
                    expectedNames[i],
                    StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
