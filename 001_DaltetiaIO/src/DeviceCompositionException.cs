using System;

namespace Daltetia.IO
{
    /// <summary>
    /// A composition exception which can arise while building a device
    /// </summary>
    [Serializable]
    public sealed class DeviceCompositionException : Exception
    {
        /// <summary>
        /// Standard Exception constructors. Pass the underlying failure as innerException to keep
        /// its stack trace.
        /// </summary>
        public DeviceCompositionException(string message) : base(message) { }
        public DeviceCompositionException(string message, Exception innerException) : base(message, innerException) { }
        public DeviceCompositionException() {}

    }
}
