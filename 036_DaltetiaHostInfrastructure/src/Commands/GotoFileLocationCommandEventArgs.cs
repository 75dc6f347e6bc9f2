using System;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// Wraps events in <see cref="GotoFileLocationCommand.GotoDirectoryRequested"/>.
    /// </summary>
    public sealed class GotoFileLocationCommandEventArgs : EventArgs
    {
        /// <summary>
        /// The command parameter carried with the request; it can be any object, or null.
        /// </summary>
        public object Parameter { get; set; }
    }
}
