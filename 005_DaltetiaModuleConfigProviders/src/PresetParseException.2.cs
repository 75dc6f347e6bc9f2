/*
 * A sealed exception whose constructors only pass a message, and optionally a cause, to Exception.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
    public sealed class PresetParseException : Exception
    {
        public PresetParseException(string message)
            : base(message) { }

        /// <summary>
        /// The cause becomes InnerException, so its stack trace stays available.
        /// </summary>
        public PresetParseException(string message, Exception inner)
            : base(message, inner) { }
    }
}
