namespace Daltetia.StackLib
{
    /// <summary>
    /// What cNetworkOip.GetMessage reads from its link's result: the same numbers the link returns,
    /// 1 for a data frame and the two LinkCommunicationStates.
    /// </summary>
    public enum eReturnStatus
    {
        GOODMSG = 1,
        CONLOSTMSG = (int)LinkCommunicationStates.STATE_DEVERROR_DISCONNECT_LINKID,
        NETCMD = (int)LinkCommunicationStates.STATE_ETHERNET_NET_COMMAND
    }
}
