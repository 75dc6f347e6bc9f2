/*
 * Declares pasting an EQ clipboard object into a channel and its curves.
 */
using System.Collections.Generic;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public interface IEqPasteProvider
    {
        void Paste(EqClipboardDataTransferObjectBase source, object channel, IEnumerable<object> channelCurves);
    }
}
