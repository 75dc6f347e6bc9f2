/*
 * Holds one TCP client connection to a device. Connect starts an asynchronous connect.
 * ConnectCallback then queues the first receive, and each ReceiveCallback queues the next one
 * until the peer closes the link or Disconnect is called. Received chunks are appended to a buffer
 * and split into frames, each a 17-byte header beginning with "$OIP" and then a payload. Each
 * complete frame is raised through OnRxBytes. Changes in connection state are reported through
 * StreamConnectedEvent, while sending is synchronous through SendTcpBytes.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters;
using System.Text;
using Daltetia.PodConst;

namespace Daltetia.StackLib
{
	[DebuggerDisplay("Connected:{Connected}  RemoteIP:{_remoteIpadd}   LocalIP:{_localIpAdd}")]
	public sealed class cTcpStream : IDisposable
	{
		private enum ConnectionStates
		{
			None, NotConnected, Connecting, Connected, Disconnecting
		}
		/// <summary>
		/// Replaced by the socket carried in each async callback's state. Dispose closes it and
		/// sets it to null.
		/// </summary>
		private Socket _tcpSocket;
		private IPEndPoint _tcpEndpoint;
		private IPAddress _remoteIpadd;
		private IPAddress _localIpAdd;
		public delegate void StreamConnected(bool connected, IPAddress ipaddress);
		public event StreamConnected StreamConnectedEvent;
		internal delegate void OnRxBytesDelegate(sQMessage rxMsg);
		internal event OnRxBytesDelegate OnRxBytes;
		/// <summary>
		/// Bytes received but not yet used by a frame. It grows with each chunk and keeps partial
		/// frames between reads.
		/// </summary>
		private byte[] _abyRxBuff;
		/// <summary>
		/// True while waiting for a header. False once a header is consumed and its payload is
		/// still pending, even across several reads.
		/// </summary>
		private bool _bNewRxFrame = true;
		private const int OIP_HEADER_TYPE = 4;
		private const int OIP_HEADER_SOURCE = 11;
		private sQMessage RxMsg;
		private ConnectionStates _connectionState = ConnectionStates.NotConnected;
		private byte[] _abyRxData;
		private bool _bDisconnect;

		private readonly RemoveBytesFromArrayStartProvider _removeBytes;

		public cTcpStream()
		{
			_removeBytes = new RemoveBytesFromArrayStartProvider();
		}



		/// <summary>
		/// A true return means only that the connect was started. The outcome comes later through
		/// StreamConnectedEvent from ConnectCallback.
		/// </summary>
		internal bool Connect(IPAddress remoteaddress, IPAddress localaddress, int port)
		{
			try
			{
				_remoteIpadd = remoteaddress;
				_tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
				{
					NoDelay = true,
					SendBufferSize = 1024
				};
				_tcpEndpoint = new IPEndPoint(remoteaddress, port);
				// Binding to the given local address with port 0 lets the system pick the port
				// while the connection uses that interface.
				_tcpSocket.Bind(new IPEndPoint(localaddress, 0));
				ConnectionState = ConnectionStates.Connecting;
				_tcpSocket.BeginConnect(_tcpEndpoint, ConnectCallback, _tcpSocket);
				return true;
			}
			catch (Exception ex)
			{
				LoggingProvider.Log(ex);
				LoggingProvider.Log(string.Format("cTcpStream.Connect: TCP can't connect to remote host: {0}", remoteaddress));
				ConnectionState = ConnectionStates.NotConnected;
				StreamConnectedEvent?.Invoke(false, _remoteIpadd);
				// On a setup failure, listeners get a disconnected event and the socket is
				// disposed.
				Dispose();
				return false;
			}
		}

		private void ConnectCallback(IAsyncResult asyncresult)
		{
			try
			{
				var socket = (Socket)asyncresult.AsyncState;
				// If the socket is not connected, a disconnected event is raised so the caller
				// learns of the failure.
				socket?.EndConnect(asyncresult);
				if (socket != null && socket.Connected)
				{
					_tcpSocket = socket;
					ConnectionState = ConnectionStates.Connected;
					_localIpAdd = ((IPEndPoint)socket.LocalEndPoint).Address;
					_abyRxData = new byte[socket.ReceiveBufferSize];
					// Start reading data
					socket.BeginReceive(_abyRxData, 0, socket.ReceiveBufferSize, SocketFlags.None, ReceiveCallback, socket);
					StreamConnectedEvent?.Invoke(true, _remoteIpadd);
					return;
				}
				ConnectionState = ConnectionStates.NotConnected;
				StreamConnectedEvent?.Invoke(false, _remoteIpadd);
			}
			catch (SocketException ex)
			{
				LoggingProvider.Log(ex);
				ConnectionState = ConnectionStates.NotConnected;
				StreamConnectedEvent?.Invoke(false, _remoteIpadd);
			}
			catch (Exception ex)
			{
				LoggingProvider.Log(ex);
				ConnectionState = ConnectionStates.NotConnected;
				StreamConnectedEvent?.Invoke(false, _remoteIpadd);
			}
		}

		private void ReceiveCallback(IAsyncResult asyncresult)
		{
			try
			{
				_tcpSocket = (Socket)asyncresult.AsyncState;
				if (_tcpSocket != null)
				{
					if (_tcpSocket.Connected)
					{
						var bytesRead = _tcpSocket.EndReceive(asyncresult);
						if (bytesRead > 0)
						{
							// The buffer is shrunk to the byte count read, so the decoder sees
							// only real data. A fresh full-size buffer is made below for the next
							// read.
							Array.Resize(ref _abyRxData, bytesRead);
							DecodeRxBytes(_abyRxData);
						}
						else
						{
							// A zero-byte read means the device closed the connection: no further read is queued.
							ConnectionState = ConnectionStates.NotConnected;
							StreamConnectedEvent?.Invoke(false, _remoteIpadd);
							return;
						}
						_abyRxData = new byte[_tcpSocket.ReceiveBufferSize];
						// No further receive is queued once Disconnect has run, which ends the
						// receive chain.
						if (_tcpSocket.Connected && (!_bDisconnect))
						{
							_tcpSocket.BeginReceive(_abyRxData, 0, _abyRxData.Length, SocketFlags.None, ReceiveCallback, _tcpSocket);
						}
					}
					else
					{
						ConnectionState = ConnectionStates.NotConnected;
						StreamConnectedEvent?.Invoke(false, _remoteIpadd);
					}
				}
				else
				{
					ConnectionState = ConnectionStates.NotConnected;
				}
			}
			catch (Exception ex1)
			{
				LoggingProvider.Log(ex1);
				// The disconnect event is raised here only if the state was still Connected.
				// Setting NotConnected stops a second exception from reporting it again.
				if ((_tcpSocket != null) && (!_tcpSocket.Connected) && (ConnectionState == ConnectionStates.Connected))
				{
					ConnectionState = ConnectionStates.NotConnected;
					StreamConnectedEvent?.Invoke(false, _remoteIpadd);
				}
			}
		}

		public void Disconnect()
		{
			try
			{
				// Disconnect, causes the system to allow the reuse of the socket, 
				// so the connection will not have to wait for the socket
				if (_tcpSocket != null && _tcpSocket.Connected)
				{
					_tcpSocket.Disconnect(false);
				}
			}
			catch (SocketException ex)
			{
				LoggingProvider.Log(ex);
			}
			catch (Exception ex)
			{
				LoggingProvider.Log(ex);
			}
			finally
			{
				// Set in finally, so the receive chain stops even when Disconnect throws.
				_bDisconnect = true;
				ConnectionState = ConnectionStates.NotConnected;
			}
		}



		/// <summary>
		/// Frame layout: bytes 0–3 hold "$OIP", byte 4 the frame type, bytes 11–14 the source IPv4
		/// address, and bytes 15–16 the payload length, low byte first. Example: a 20-byte chunk
		/// with 0x03 at byte 15 and 0x00 at byte 16 gives a 3-byte payload. After the 17-byte
		/// header is consumed the 3 bytes are copied and raised. With 0 bytes left, the next pass
		/// stops at the length check.
		/// </summary>
		private void DecodeRxBytes(byte[] abyData)
		{

			try
			{
				var headerType = new byte[4];
				var headerSource = new byte[4];
				var iLenOldBuff = 0;
				if (abyData == null || abyData.Length == 0)
				{
					return;
				}
				if (_abyRxBuff == null)
				{
					_abyRxBuff = new byte[abyData.Length];
				}
				else
				{
					iLenOldBuff = _abyRxBuff.Length;
					Array.Resize(ref _abyRxBuff, (_abyRxBuff.Length + abyData.Length));
				}
				Array.Copy(abyData, 0, _abyRxBuff, iLenOldBuff, abyData.Length);
				while (true)
				{
					if (_bNewRxFrame)
					{
						if (_abyRxBuff.Length < OIP_HEADER_MIN)
						{
							return;
						}
						RxMsg = new sQMessage();
						Array.Copy(_abyRxBuff, 0, headerType, 0, OIP_HEADER_TYPE);
						var type = Encoding.ASCII.GetString(headerType);
						// Without the marker, the count passed to _removeBytes is one byte and the
						// check repeats, so the search moves forward one byte at a time.
						if (type != "$OIP")
						{
							_removeBytes.Parse(ref _abyRxBuff, 1);
							continue;
						}
						RxMsg.FrameType = (char)_abyRxBuff[4];
						Array.Copy(_abyRxBuff, OIP_HEADER_SOURCE, headerSource, 0, 4);
						RxMsg.DeviceIpAddress = new IPAddress(headerSource);
						// Example: 0x10 at byte 15 and 0x01 at byte 16 give a length of 0x0110,
						// which is 272 bytes.
						var iMsgLen = (ushort)(_abyRxBuff[15] | (_abyRxBuff[16] << 8));
						RxMsg.abyData = new byte[iMsgLen];
						_bNewRxFrame = false;
						_removeBytes.Parse(ref _abyRxBuff, OIP_HEADER_MIN);
					}
					if (!_bNewRxFrame)
					{
						// If the payload is incomplete the method returns with _bNewRxFrame false,
						// so the next chunk goes straight to the payload.
						if (_abyRxBuff.Length < RxMsg.abyData.Length)
						{
							return;
						}
						Array.Copy(_abyRxBuff, 0, RxMsg.abyData, 0, RxMsg.abyData.Length);
						OnRxBytes?.Invoke(RxMsg);
						_bNewRxFrame = true;
						_removeBytes.Parse(ref _abyRxBuff, RxMsg.abyData.Length);;
					}
				}
			}
			catch (Exception ex)
			{
				LoggingProvider.Log(string.Format("cTcpStream.DecodeRxBytes Exception: {0}", ex));
			}
		}



		internal bool SendTcpBytes(byte[] abyData)
		{
			try
			{
				if (_tcpSocket == null)
				{
					ConnectionState = ConnectionStates.NotConnected;
					return false;
				}
				// GetRemote end point IP to check to see if still connected
				_tcpSocket.Poll(-1, SelectMode.SelectWrite); // checking conn.
				// Null or empty data sends nothing, but the connection check below still runs and
				// decides the result.
				if (abyData != null && abyData.Length > 0)
				{
					_tcpSocket.Send(abyData);
				}
				if (_tcpSocket?.Connected == false)
				{
					// The state guard means listeners are told of a lost connection only once.
					if (_connectionState != ConnectionStates.NotConnected)
					{
						_connectionState = ConnectionStates.NotConnected;
						StreamConnectedEvent?.Invoke(false, _remoteIpadd);
					}
					return false;
				}
			}
			catch (SocketException ex)
			{
				LoggingProvider.Log(ex);
				// Called when we have tried to connect but house is not there/switched off.
				if (_connectionState != ConnectionStates.NotConnected)
				{
					_connectionState = ConnectionStates.NotConnected;
					StreamConnectedEvent?.Invoke(false, _remoteIpadd);
				}
				return false;
			}
			return true;
		}

		public void Dispose()
		{
			// Repeated calls do nothing once the socket is null, and Connected then reads false.
			if (_tcpSocket != null)
			{
				_tcpSocket.Close();
				_tcpSocket.Dispose();
				_tcpSocket = null;
			}
		}

		#region Declare Constants
		/// <summary>
		/// The header size: the 4-byte marker through the 2-byte length ending at byte 16.
		/// </summary>
		private const int OIP_HEADER_MIN = 17;
		#endregion

		internal IPAddress RemoteEndPointIP
		{
			get => _remoteIpadd;
			set => _remoteIpadd = value;
		}
		internal IPAddress LocalEndPointIP => _localIpAdd;
		internal bool Connected => _tcpSocket != null && _tcpSocket.Connected;

		private ConnectionStates ConnectionState
		{
			get => _connectionState;
			set
			{
				_connectionState = value;
			}
		}

	}
}
