using System.Collections.Generic;

namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Splits a multi-message into its sub-messages.
    /// </summary>
    public interface IMultiMessageDecoderProvider
    {
        List<sMsg> Parse(sMsg multiMsg);
    }
}
