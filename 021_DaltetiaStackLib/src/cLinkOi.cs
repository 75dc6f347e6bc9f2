/*
 * Gives each member of the link contract an empty or neutral default, so derived links override
 * only the members they use.
 */
using System.Net;
using Daltetia.GarsanixLib;

namespace Daltetia.StackLib
{
    /// <summary>
    /// Defaults: void members do nothing, bool members return false, numeric results are 0 and out
    /// parameters are cleared; the auto-properties just store what they are given.
    /// </summary>
    public abstract class cLinkOi : Link, ILink, System.IDisposable
    {
        /// <summary>
        /// Backing field for LocalIp; it starts null and, once set, cannot be cleared through the
        /// setter.
        /// </summary>
        private IPAddress _localIp;

        public virtual void Dispose()
        {
        }

        public virtual uint LinkAddress { get; set; }
        public virtual uint LinkBroadcastAddress { get; set; }
        public virtual bool PeekBytes { get; set; }
        public virtual string Port { get; set; }
        public virtual int Rate { get; set; }
        public virtual bool TransmitBusy { get; set; }

        public virtual void ChangeDeviceConnection(uint linkAdress, bool connect)
        {
        }

        public virtual bool CheckLinkAddress(uint uLinkAddr)
        {
            return false;
        }

        /// <summary>
        /// By default reports no message: aby is null, both numbers are 0 and the return value is
        /// 0, so callers must cope with a null array.
        /// </summary>
        public virtual int GetMessage(out byte[] aby, out uint uLinkAddress, out uint uRxSeq)
        {
            aby = null;
            uLinkAddress = 0;
            uRxSeq = 0;
            return 0;
        }

        public virtual uint GetRandomLinkAddress()
        {
            return 0;
        }

        public virtual bool GetTestByte(out byte by)
        {
            by = 0x00;
            return false;
        }

        public virtual void GoOffline()
        {
        }

        public virtual bool GoOnline()
        {
            return false;
        }

        public virtual void SendNetCommand(byte command, IPAddress address, bool guaranteed = false,
            bool priority = false)
        {
        }

        public virtual bool Transmitting => false;

        public virtual void ConnectToDevice(IPAddress remoteAddress, IPAddress localAddress, int port)
        {
        }

        public virtual void DisconnectFromDevice(IPAddress remoteAddress)
        {
        }

        public virtual bool HasDeviceConnection(IPAddress address)
        {
            return false;
        }

        public virtual IPAddress LocalIp
        {
            get => _localIp;
            // A null assignment is ignored and the previous address is kept; overrides that call
            // the base setter keep this rule.
            set
            {
                if (value == null)
                    return;

                _localIp = value;
            }
        }

        public virtual void CreateSockets(IPAddress remoteAddress, IPAddress localAddress, int port)
        {
        }

        public virtual void SendLL(byte[] abyMsgData, uint linkAdress, uint uSeq, DeliveryServices service, int Misc,
            string tag)
        {
        }
    }
}
