/*
 * Enum of supported device models, each with an explicit number and a ModelArchitecture attribute:
 * twelve are Stamp, six are Asc and one is Whitechip.
 */
using Daltetia.Branding;

namespace Daltetia.Host.Infrastructure.IoC
{
    /// <summary>
    /// Values are explicit and not in numeric order; for example, Stamp44CF at 3644 comes before
    /// Stamp44C at 3437. Reordering members therefore changes nothing, while editing a number
    /// changes what any stored or cast value maps to.
    /// </summary>
    public enum SupportedModelTypes {
        /// <summary>
        /// Each member's ModelArchitecture attribute ties it to Stamp, Asc or Whitechip.
        /// </summary>
        [ModelArchitecture(DeviceArchitecture.Asc)]
        Asc48 = 2746,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp44M = 3123,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp44CF = 3644,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp44C = 3437,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp44MF = 3544,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        MAStamp44MF_IK42 = 3520,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        MAStamp44MF_IK41 = 3967,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp88C = 3124,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp48M = 3153,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp48MII = 3548,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        MAStamp48MII = 3521,
        [ModelArchitecture(DeviceArchitecture.Asc)]
        MAAsc48MII = 3522,
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp88CII = 3688,
        [ModelArchitecture(DeviceArchitecture.Asc)]
        Asc48MII = 3748,
        /// <summary>
        /// WhiteChip is the only Whitechip model listed.
        /// </summary>
        [ModelArchitecture(DeviceArchitecture.Whitechip)]
        WhiteChip = 3723,

        /// <summary>
        /// Every number in the enum is unique, so each value maps back to exactly one member.
        /// </summary>
        [ModelArchitecture(DeviceArchitecture.Asc)]
        NSC24 = 4010,
        [ModelArchitecture(DeviceArchitecture.Asc)]
        NSC46 = 4014,
        [ModelArchitecture(DeviceArchitecture.Asc)]
        NSC48 = 4018,

        /// <summary>
        /// An int that matches none of these numbers still casts without error to an unnamed enum
        /// value, so lookups must handle that case.
        /// </summary>
        [ModelArchitecture(DeviceArchitecture.Stamp)]
        Stamp48MIIFIRDemo = 9999,
    }
}
