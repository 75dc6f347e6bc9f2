namespace Daltetia.IO.File.Providers
{
    /// <summary>
    /// Models of the compatibility matrix; each value is the device's model number (as in
    /// SupportedModelTypes), so a ModelNo casts straight to its member. The F models are the MII
    /// ones, the iK models the MA ones.
    /// </summary>
    internal enum CompatibilityModels
    {
        ASC48 = 2746,
        ASC48F = 3748,
        Stamp_44M = 3123,
        Stamp_44MF = 3544,
        Stamp_48M = 3153,
        Stamp_48MF = 3548,
        Stamp_44C = 3437,
        Stamp_44CF = 3644,
        Stamp_88C = 3124,
        Stamp_88CF = 3688,
        WhiteChip = 3723,
        iK42 = 3520,
        iK41 = 3967,
        iK81 = 3521,

        /// <summary>
        /// No model number in the tree names DX4: no device's ModelNo casts to it.
        /// </summary>
        DX4 = -1
    }
}
