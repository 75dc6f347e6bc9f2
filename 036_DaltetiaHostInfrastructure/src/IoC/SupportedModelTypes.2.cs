/*
 * Maps each supported device model name to an explicit integer code.
 */
namespace Daltetia.Host.Infrastructure.IoC
{
    public enum SupportedModelTypes
    {
        /// <summary>
        /// The codes are set explicitly and are not in declaration order, so reordering or
        /// inserting members leaves existing codes unchanged.
        /// </summary>
        Asc48 = 2746,
        Stamp44M = 3123,
        Stamp44CF = 3644,
        Stamp44C = 3437,
        Stamp44MF = 3544,
        MAStamp44MF_IK42 = 3520,
        MAStamp44MF_IK41 = 3967,
        Stamp88C = 3124,
        Stamp48M = 3153,
        Stamp48MII = 3548,
        MAStamp48MII = 3521,
        MAAsc48MII = 3522,
        Stamp88CII = 3688,
        Asc48MII = 3748,
        WhiteChip = 3723,
        NSC24 = 4010,
        NSC46 = 4014,
        NSC48 = 4018,
        Stamp48MIIFIRDemo = 9999
    }
}
