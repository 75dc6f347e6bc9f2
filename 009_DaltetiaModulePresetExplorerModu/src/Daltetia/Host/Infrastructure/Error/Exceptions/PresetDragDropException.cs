namespace Daltetia.Host.Infrastructure.Error.Exceptions
{
    using System;

    /// <summary>
    /// Raised when a preset dropped on a device slot cannot be built for the device's DSP.
    /// Only DevicePresetName uses it.
    /// </summary>
    internal sealed class PresetDragDropException : Exception
    {
        internal const string UnsupportedDSPErrorMessage = "The preset cannot be built for this device's DSP.";

        public PresetDragDropException()
            : base(UnsupportedDSPErrorMessage)
        {
        }
    }
}
