namespace Daltetia.StackLib
{
    /// <summary>
    /// Results of cLinkOip.GetMessage besides 0 (nothing queued) and 1 (a data frame): a send to the
    /// device failed, or a one-byte network command arrived.
    /// </summary>
    public enum LinkCommunicationStates
    {
        STATE_DEVERROR_DISCONNECT_LINKID = 2,
        STATE_ETHERNET_NET_COMMAND = 3
    }
}
