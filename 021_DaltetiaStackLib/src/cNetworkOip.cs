/*
 * Runs the node network over TCP/IP: outgoing messages are turned into bytes and passed to the
 * link, and incoming link data is turned back into messages or single-byte network commands. The
 * link (cLinkOip) does the socket work. GetMessage also keeps each node's connection state current
 * by marking it connected, refreshed or lost from what arrives. Heartbeats and
 * start/end-of-transaction markers are single command bytes sent through the same link. Turning
 * discovery on through DiscoveringDevices also enables Ethernet device discovery and starts it
 * running continuously.
 */
using System;
using System.Diagnostics;
using System.Net;
using Daltetia.GarsanixLib;
using Daltetia.PodConst;
using Daltetia.StackLib.Properties;

namespace Daltetia.StackLib
{
	/// <summary>
	/// Object inherits from Network class to implement the
	/// Network transport functions over Ethernet IP
	/// </summary>
	[DebuggerDisplay("cNetworkOip: Discovery Enabled:{DiscoveryEnabled}  Is Discovering: {DiscoveringDevices}  Port:{Port}")]
	public sealed class cNetworkOip : cNetworkOi
	{
		#region Public Variables;
		/// <summary>
		/// Single-byte network commands sent with SendNetCommand and recognised in GetMessage when
		/// the link reports NETCMD.
		/// </summary>
		public enum ebyNetworkCommands : byte
		{
			HB = 0x48,
			CT = 0x43,
			DI = 0x44,
			SOT = 0x53,
			EOT = 0x45,
		};

		#endregion

		/// <summary>
		/// Exposed through ConnectionTimePeriod.
		/// </summary>
		private const uint uCONNECTION_TIME_PERIOD_MS = 2500;
		public const int OIPPORT = 0x0000F801;
		/// <summary>
		/// Passed to the heartbeat timer in the constructor and exposed through
		/// KeepAliveTimePeriod.
		/// </summary>
		private const int uKEEP_ALIVE_TIME_PERIOD_MS = 2000;
		private readonly DeviceHandleProvider _getMessageDevHandleProvider;
		private readonly DeviceHandleProvider _sendToLinkDevHandleProvider;
		private readonly IBytesToMsgDecoderProvider _messageParser;
		bool _discoveryEnabled;

		public bool DiscoveryEnabled
		{
			get => _discoveryEnabled;
			set
			{
				_discoveryEnabled = value;
				EthernetDevDiscovery.Enabled = value;
			}
		}

		readonly MsgToBytesProvider _msgToBytes;

		/// <summary>
		/// MyLink is created first, because every send and connect in this class goes through it.
		/// </summary>
		public cNetworkOip(FileVersionInfo fvi) : base(fvi)
		{
			MyLink = new cLinkOip();
			InitNetworkOipNodeScanner();
			InitNetworkOipHeartbeatTimer(uKEEP_ALIVE_TIME_PERIOD_MS);
			_getMessageDevHandleProvider = new DeviceHandleProvider();
			_msgToBytes = new MsgToBytesProvider();
			_sendToLinkDevHandleProvider = new DeviceHandleProvider();
			_messageParser = new SmsgBytesToMsgDecoderProvider_2();
		}

		/// <summary>
		/// The link is nulled after disposal, so a second Dispose skips it before passing on to the
		/// base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{

				if (MyLink != null)
				{
					MyLink.Dispose();
					MyLink = null;
				}
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// OIP specific message processing goes here (override)
		/// </summary>
		/// 
		protected override bool DerivedNetJobs(cNetNode node, bool dontSendAnything)
		{			
			return false;
		}

		/// <summary>
		/// OIP specific SendHeartbeat (override)
		/// </summary>
		protected override void SendHeartbeat(cNetNode node)
		{
			if (!node.Connected)
			{
				return;
			}
			var ipa = IPAddress.Parse(node.LinkAddress.ToString());
			MyLink.SendNetCommand((byte)ebyNetworkCommands.HB, ipa, false, false);
		}

		/// <summary>
		/// A return of 0 means nothing to report, and msg is then left as a default sMsg. A
		/// non-zero status is returned with msg filled in only for GOODMSG. Any message from a
		/// known node other than CONLOSTMSG marks that node connected and refreshes it.
		/// </summary>
		public override int GetMessage(out sMsg msg)
		{
			msg = new sMsg();
			var iRetVal = GetLinkMessage(out var abyMsg, out var linkAddress, out var oipAddress);
			if (iRetVal == 0)
			{
				return iRetVal;
			}
			
			// Data from an address with no matching node is dropped and reported as 0.
			var cNode = FindNodeFromLinkAddress(linkAddress);
			if (cNode == null)
			{
				return 0;
			}
			// A lost-connection status only marks the node disconnected; nothing is parsed.
			if (iRetVal == (int)eReturnStatus.CONLOSTMSG)
			{
				ChangeDeviceConnection(cNode, false, Resources.String15);
				return iRetVal;
			}
			if (!cNode.Connected)
			{
				ChangeDeviceConnection(cNode, true, Resources.String17);
			}

			cNode.RefreshConnection();

			if (iRetVal == (int)eReturnStatus.GOODMSG)
			{
				msg = _messageParser.Parse(abyMsg);
				var msgDeviceHandle = _getMessageDevHandleProvider.GetDeviceHandle(msg.Source); ;
				// If the handle provider returns 0xFF000000 for the source, the parsed message is
				// not reported: the return becomes 0.
				if (msgDeviceHandle == 0xFF000000)
				{
					iRetVal = 0;
				}
				else
				{
					CheckConnection(msg, linkAddress);
					cNode.RefreshConnection();
				}
			}
			else if (iRetVal == (int)eReturnStatus.NETCMD)
			{
				// For network commands the first byte of the payload holds the command.
				switch (abyMsg[0])
				{
					case (byte)cNetworkOip.ebyNetworkCommands.HB:
						cNode.RefreshConnection();
						break;

					case (byte)cNetworkOip.ebyNetworkCommands.CT:
						Console.WriteLine(cNetworkOip.ebyNetworkCommands.CT);
						if (DiscoveringDevices)
						{
							FoundDevices = true;
						}
						break;

					case (byte)cNetworkOip.ebyNetworkCommands.SOT:
						Console.WriteLine(cNetworkOip.ebyNetworkCommands.SOT);
						break;

					case (byte)cNetworkOip.ebyNetworkCommands.EOT:
						Console.WriteLine(cNetworkOip.ebyNetworkCommands.EOT);
						NotifyEndOfTransaction();
						break;

					case (byte)cNetworkOip.ebyNetworkCommands.DI:
						Console.WriteLine(cNetworkOip.ebyNetworkCommands.DI);
						ChangeDeviceConnection(linkAddress, false, Resources.String18);
						break;

					case 0x46:
						break;
					case 0x47:
						break;
				}
			}

			// While discovering, any message that reaches this point, including one whose handle
			// was rejected, counts as a found device.
			if (DiscoveringDevices)
			{
				FoundDevices = true;
			}
			return iRetVal;
		}

		/// <summary>
		/// Exceptions from byte conversion or from the link send are only logged, so the caller
		/// gets no sign that a send failed.
		/// </summary>
		protected override void SendToLink(sMsg msg, uint linkAddress)
		{
			if (!string.IsNullOrWhiteSpace(msg.Tag))
			{
				Console.WriteLine("cNetworkOip.SendToLink (rcvd): " + msg.Tag + "\r\n");
			}

			var cNode = FindNode(_sendToLinkDevHandleProvider.GetDeviceHandle(msg.Destination));
			try
			{
				var abyOutputMsg = _msgToBytes.Parse(msg);
				if (!string.IsNullOrWhiteSpace(msg.Tag))
				{
					Console.WriteLine("cNetworkOip.SendToLink (sending to link): " + msg.Tag + "\r\n");
				}
				Link.SendLL(abyOutputMsg, linkAddress, 0, msg.DeliveryService, 0, msg.Tag);
				if (!string.IsNullOrWhiteSpace(msg.Tag))
				{
					Console.WriteLine("cNetworkOip.SendToLink (sending to link - done): " + msg.Tag + "\r\n");
				}
			}
			catch (TextValidationException e)
			{
				// Text containing invalid utf character (ex 0xc2)
				LoggingProvider.Log(e.Message);
			}
			catch(OperationCanceledException e)
			{
				LoggingProvider.Log(e);
			}
			catch (Exception e)
			{
				LoggingProvider.Log(e);
			}
		}

		/// <summary>
		/// Both time periods are fixed constants, in milliseconds.
		/// </summary>
		public override uint KeepAliveTimePeriod => uKEEP_ALIVE_TIME_PERIOD_MS;

		/// <summary>
		/// The port is fixed: the getter returns OIPPORT in decimal ("63489" for 0xF801), and
		/// assigned values are ignored.
		/// </summary>
		public override string Port
		{
			get => OIPPORT.ToString();
			set { }
		}

		protected override void CreateIpConnection(cNetNode node, IPAddress localIp, int port)
		{
			var ipa = IPAddress.Parse(node.LinkAddress.ToString());
			// A connection is opened only if the link has none for this address, so repeated calls
			// do not duplicate it.
			if (!MyLink.HasDeviceConnection(ipa))
			{
				MyLink.ConnectToDevice(ipa, localIp, port);
			}
		}

		public override void SendTransactionMarker(cNetNode node, bool IsStart)
		{
			// The receiving side handles EOT in GetMessage by calling NotifyEndOfTransaction.
			var c = IsStart ? (byte)ebyNetworkCommands.SOT : (byte)ebyNetworkCommands.EOT;
			MyLink.SendNetCommand(c, IPAddress.Parse(node.LinkAddress.ToString()), false, false);
		}

		public override bool DiscoveringDevices
		{
			get => bDiscoveringDevices;
			// Setting false disables discovery but makes no stop call; only true starts continuous
			// discovery.
			set
			{
				bDiscoveringDevices = value;
				DiscoveryEnabled = value;
				if (value)
				{
					EthernetDevDiscovery.StartContinuousDiscovery();
				}
			}
		}
		public override uint ConnectionTimePeriod => uCONNECTION_TIME_PERIOD_MS;

	}
}
