namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Method code, carried in bits 16..23 of the method word. Reserved (0) is the code of an
    /// empty message; the other codes are numbered in order, aliases share one value.
    /// </summary>
    public enum eMethodCodes
    {
        Reserved = 0,
        Set,
        METHOD_GET,
        METHOD_SEND,
        METHOD_REGISTER,
        NFC_SET_STATE,
        NFC_FETCH_STATE,
        Absolute_Plant,
        /// <summary>
        /// A message whose blob holds several sub-messages (ExplodeMultiMessageDecoderProvider).
        /// </summary>
        CODE_MULTI_MESSAGE,
        mcSet = Set,
        eMultiMethodCode = CODE_MULTI_MESSAGE,
    }
}
