/*
 * Supplies a fixed table that maps each CompatibilityModels key to the models listed as compatible
 * with it. Fetch builds a new dictionary and new arrays on every call and keeps no state. The part
 * is exported as non-shared, so one caller changing the result cannot affect another. Every key
 * lists itself, but the table is not symmetric, so the key chosen for a lookup matters.
 */
using System.Collections.Generic;
using Daltetia.Data;
using System.ComponentModel.Composition;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    /// Non-shared export, so each import gets its own instance; with no fields, that only avoids
    /// sharing one object.
    /// </summary>
    [Export(typeof(DeviceCompatibilityMatrixProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceCompatibilityMatrixProvider
    {
        /// <summary>
        /// The values are arrays exposed as IEnumerable, and each keeps the order shown below, with
        /// no sorting.
        /// </summary>
        internal Dictionary<CompatibilityModels, IEnumerable<CompatibilityModels>> Fetch()
        {
            // In the Stamp group, 44M, 48M and 44C each list all six 44 and 48 variants, while
            // 44MF, 48MF and 44CF list only the three F variants. 88C lists those six plus 88C and
            // 88CF, and 88CF lists the three F variants plus itself. Example: 44M lists 44MF, but
            // 44MF does not list 44M. WhiteChip, ASC48F and DX4 list only themselves, ASC48 adds
            // ASC48F, and iK42, iK41 and iK81 each list all three iK models.
            var retVal = new Dictionary<CompatibilityModels, IEnumerable<CompatibilityModels>>
            {
                {
                    CompatibilityModels.Stamp_44M,
                    new[]
                    {
                        CompatibilityModels.Stamp_44M,
                        CompatibilityModels.Stamp_44MF,
                        CompatibilityModels.Stamp_48M,
                        CompatibilityModels.Stamp_48MF,
                        CompatibilityModels.Stamp_44C,
                        CompatibilityModels.Stamp_44CF
                    }
                },
                {
                    CompatibilityModels.Stamp_44MF,
                    new[]
                    {
                        CompatibilityModels.Stamp_44MF,
                        CompatibilityModels.Stamp_48MF,
                        CompatibilityModels.Stamp_44CF
                    }
                },
                {
                    CompatibilityModels.Stamp_48M,
                    new[]
                    {
                        CompatibilityModels.Stamp_44M,
                        CompatibilityModels.Stamp_44MF,
                        CompatibilityModels.Stamp_48M,
                        CompatibilityModels.Stamp_48MF,
                        CompatibilityModels.Stamp_44C,
                        CompatibilityModels.Stamp_44CF
                    }
                },
                {
                    CompatibilityModels.Stamp_48MF,
                    new[]
                    {
                        CompatibilityModels.Stamp_44MF,
                        CompatibilityModels.Stamp_48MF,
                        CompatibilityModels.Stamp_44CF
                    }
                },
                {
                    CompatibilityModels.Stamp_44C,
                    new[]
                    {
                        CompatibilityModels.Stamp_44M,
                        CompatibilityModels.Stamp_44MF,
                        CompatibilityModels.Stamp_48M,
                        CompatibilityModels.Stamp_48MF,
                        CompatibilityModels.Stamp_44C,
                        CompatibilityModels.Stamp_44CF
                    }
                },
                {
                    CompatibilityModels.Stamp_44CF,
                    new[]
                    {
                        CompatibilityModels.Stamp_44MF,
                        CompatibilityModels.Stamp_48MF,
                        CompatibilityModels.Stamp_44CF
                    }
                },
                {
                    CompatibilityModels.Stamp_88C,
                    new[]
                    {
                        CompatibilityModels.Stamp_44M,
                        CompatibilityModels.Stamp_44MF,
                        CompatibilityModels.Stamp_48M,
                        CompatibilityModels.Stamp_48MF,
                        CompatibilityModels.Stamp_44C,
                        CompatibilityModels.Stamp_44CF,
                        CompatibilityModels.Stamp_88C,
                        CompatibilityModels.Stamp_88CF
                    }
                },
                {
                    CompatibilityModels.Stamp_88CF,
                    new[]
                    {
                        CompatibilityModels.Stamp_44MF,
                        CompatibilityModels.Stamp_48MF,
                        CompatibilityModels.Stamp_44CF,
                        CompatibilityModels.Stamp_88CF
                    }
                },
                { CompatibilityModels.WhiteChip, new[] { CompatibilityModels.WhiteChip } },
                { CompatibilityModels.ASC48F, new[] { CompatibilityModels.ASC48F } },
                { CompatibilityModels.ASC48, new[] { CompatibilityModels.ASC48, CompatibilityModels.ASC48F } },
                {
                    CompatibilityModels.iK42,
                    new[] { CompatibilityModels.iK42, CompatibilityModels.iK41, CompatibilityModels.iK81 } },
                {
                    CompatibilityModels.iK41,
                    new[] { CompatibilityModels.iK42, CompatibilityModels.iK41, CompatibilityModels.iK81 } },
                {
                    CompatibilityModels.iK81,
                    new[] { CompatibilityModels.iK42, CompatibilityModels.iK41, CompatibilityModels.iK81 } },
                { CompatibilityModels.DX4, new[] { CompatibilityModels.DX4 } }
            };
            // A value missing from these keys has no entry, so indexing the result with it throws
            // KeyNotFoundException; TryGetValue returns false instead.
            return retVal;
        }
    }
}
