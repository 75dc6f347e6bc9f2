/*
 * A sealed, serializable exception with no state of its own; each constructor passes its message
 * and cause straight to Exception.
 */
using System;

namespace Daltetia.IO
{
    [Serializable]
    public sealed class DeviceCompositionException : Exception
    {
        public DeviceCompositionException(string message) : base(message)
        {
        }

        /// <summary>
        /// The wrapped exception is kept as InnerException.
        /// </summary>
        public DeviceCompositionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DeviceCompositionException()
        {
        }
    }
}
