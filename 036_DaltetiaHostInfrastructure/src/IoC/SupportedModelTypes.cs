using Daltetia.Branding;

namespace Daltetia.Host.Infrastructure.IoC
{
    /// <summary>
    /// Values are explicit, not sequential, so members can be reordered without changing their
    /// numbers.
    /// </summary>
    public enum SupportedModelTypes {
        /// <summary>
        /// Each member's ModelArchitecture attribute ties it to DSP1, DSP2 or DSP3.
        /// </summary>
        [ModelArchitecture(DeviceArchitecture.DSP2)]
        Asc48 = 2746,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp44M = 3123,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp44CF = 3644,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp44C = 3437,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp44MF = 3544,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        MAStamp44MF_IK42 = 3520,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        MAStamp44MF_IK41 = 3967,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp88C = 3124,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp48M = 3153,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp48MII = 3548,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        MAStamp48MII = 3521,
        [ModelArchitecture(DeviceArchitecture.DSP2)]
        MAAsc48MII = 3522,
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp88CII = 3688,
        [ModelArchitecture(DeviceArchitecture.DSP2)]
        Asc48MII = 3748,
        /// <summary>
        /// WhiteChip is the only DSP3 model listed.
        /// </summary>
        [ModelArchitecture(DeviceArchitecture.DSP3)]
        WhiteChip = 3723,

        [ModelArchitecture(DeviceArchitecture.DSP2)]
        NSC24 = 4010,
        [ModelArchitecture(DeviceArchitecture.DSP2)]
        NSC46 = 4014,
        [ModelArchitecture(DeviceArchitecture.DSP2)]
        NSC48 = 4018,

        /// <summary>
        /// At 9999, this is the highest value and sits well apart from the other model numbers.
        /// </summary>
        [ModelArchitecture(DeviceArchitecture.DSP1)]
        Stamp48MIIFIRDemo = 9999,
    }
}
