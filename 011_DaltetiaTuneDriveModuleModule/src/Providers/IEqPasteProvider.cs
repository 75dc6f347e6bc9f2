using System.Collections.Generic;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// Targets differ in type, so the channel is passed as object and each implementation handles
    /// its own target types.
    /// </summary>
    public interface IEqPasteProvider
    {
        /// <summary>
        /// Performs the paste
        /// </summary>
        /// <param name="source">The data to paste in</param>
        /// <param name="channel">The target, could be output channel, input channel or just the whole device</param>
        /// <param name="channelCurves">The curves</param>
        void Paste(EqClipboardDataTransferObjectBase source, object channel, IEnumerable<object> channelCurves);
    }
}
