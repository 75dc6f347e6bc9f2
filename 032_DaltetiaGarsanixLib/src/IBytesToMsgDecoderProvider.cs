namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Decodes one message from its wire bytes.
    /// </summary>
    public interface IBytesToMsgDecoderProvider
    {
        sMsg Parse(byte[] aby);
    }
}
