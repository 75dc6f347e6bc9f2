namespace Daltetia.StackLib
{
    /// <summary>
    /// cNetwork.GetMessage's result as a caller reads it: 0 when nothing is queued, a received
    /// message, or a lost connection (a network command is none of these). Retries and duplicates
    /// are results of other transports, which this stack does not give.
    /// </summary>
    public enum StackStatii
    {
        NO_MESSAGES = 0,
        MESSAGE_RECIEVED = (int)eReturnStatus.GOODMSG,
        CONNECTION_FAULT = (int)eReturnStatus.CONLOSTMSG,
        STOPPING_RETRIES = 4,
        MESSAGE_DUPLICATE = 5
    }
}
