using Daltetia.GarsanixLib;

namespace Daltetia.StackLib
{
    /// <summary>
    /// The transport a cNetwork sends through (cLinkOi and its links): the queue state, the
    /// broadcast address, sending a serialised message and telling the link of a node's
    /// connection change.
    /// </summary>
    public interface ILink
    {
        bool TransmitBusy { get; }

        uint LinkBroadcastAddress { get; }

        void SendLL(byte[] abyMsgData, uint linkAdress, uint uSeq, DeliveryServices service, int Misc, string tag);

        void ChangeDeviceConnection(uint linkAdress, bool connect);
    }
}
