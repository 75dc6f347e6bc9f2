/*
 * Defines an exception for a rejected finite state transition; alongside the usual message,
 * inner-exception and serialization constructors, one constructor records the expected and
 * requested states in Data.
 */
using System;
using System.Runtime.Serialization;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public sealed class InvalidStateTransitionException : Exception
    {
        public InvalidStateTransitionException()
        {
        }

        public InvalidStateTransitionException(string message) : base(message)
        {
        }

        /// <summary>
        /// Uses a fixed message and stores both integers under the keys expectedCurrentState and
        /// tryingToTansitionTo, so handlers read the states from Data, not the message text.
        /// </summary>
        public InvalidStateTransitionException(int expectedCurrent, int newState)
            : base("Invalid finite state transition")
        {
            Data.Add("expectedCurrentState", expectedCurrent);
            Data.Add("tryingToTansitionTo", newState);
        }

        public InvalidStateTransitionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public InvalidStateTransitionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
