/*
 * Carries link-layer messages to and from networked devices over one TCP stream per remote IP
 * address, held in a concurrent dictionary. SendLL and SendNetCommand queue outgoing payloads
 * through PushTransmit. A background thread started in GoOnline dequeues each one, wraps it in a
 * framed header with CreateLinkFrame and writes it through SendtoStream. Bytes received from the
 * streams, connect and disconnect notices, and a marker for each failed send go into a receive
 * queue that callers drain one message at a time through GetMessage. GoOnline must run before
 * anything is sent, because it creates the wake-up event the transmit path signals, and two timers
 * run alongside: one decays the transmit-depth counter, the other restarts a dead transmit thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using Daltetia.GarsanixLib;
using Daltetia.PodConst;
using Daltetia.StackLib.Properties;

namespace Daltetia.StackLib
{
    /// <inheritdoc />
    public sealed class cLinkOip : cLinkOi
    {
        /// <summary>
        /// Frame-type byte written at header offset 4: a data frame makes GetMessage return 1, a
        /// net-command frame makes it return the net-command state.
        /// </summary>
        private const char OIP_DATA_FRAME = 'D';
        private const char OIP_NETCOMMAND_FRAME = 'N';
        internal const string OIP_DELIM = "$OIP";
        /// <summary>
        /// The 17 bytes are 4 delimiter bytes, 1 type byte, 2 reserved bytes, two 4-byte IPv4
        /// addresses at offsets 7 and 11, then a 2-byte little-endian payload length at offset 15,
        /// so the payload starts at offset 17.
        /// </summary>
        internal const int OIP_HEADER_LENGTH = 17;
        internal const int OIP_HEADER_TYPE_INDEX = 4;
        internal const int OIP_HEADER_SOURCE_INDEX = 11;
        internal const int OIP_PAYLOAD_LENGTH_INDEX = 15;
        internal const int OIP_PAYLOAD_INDEX = 15 + 2;

        public delegate void ChangeNodeConnectionStatus(bool connected, IPAddress ipaddress);

        /// <summary>
        /// Every 50 ms the progress timer subtracts 20 from the transmit-depth counter.
        /// </summary>
        private const int PROGRESS_PERIOD = 50;
        private const int PROGRESS_DECREMENT = 20;

        /// <summary>
        /// Each queue is guarded by locking on the queue object itself, and every thread that
        /// touches it uses Monitor on that same instance.
        /// </summary>
        private readonly Queue<sQMessage> _qReceive = new Queue<sQMessage>();
        private readonly Queue<sQMessage> _qTransmit = new Queue<sQMessage>();

        /// <summary>
        /// Holds one stream per remote device address. Entries are added in ConnectToDevice and
        /// removed on disconnect or in GoOffline.
        /// </summary>
        private readonly ConcurrentDictionary<IPAddress, cTcpStream> _htStreams;

        private readonly IPAddress _broadcastIPAddress;

        private readonly System.Timers.Timer tmrProgress = new System.Timers.Timer();
        private readonly System.Timers.Timer tmrTransmitThreadDaemon = new System.Timers.Timer();

        private Thread _txQueueThread;

        /// <summary>
        /// </summary>
        public cLinkOip()
        {
            _htStreams = new ConcurrentDictionary<IPAddress, cTcpStream>();
            _broadcastIPAddress = IPAddress.Parse("0.0.0.0");
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TmrProgress_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Decays the depth by 20 per tick, clamped at zero, so the counter falls back over
            // time. For example, a depth of 45 goes to 25, then 5, then 0, and at 0 the high-water
            // mark _nTxQDeepest is reset as well.
            if (_nTxQDepth > 0)
            {
                if (_nTxQDepth >= PROGRESS_DECREMENT)
                    _nTxQDepth -= PROGRESS_DECREMENT;
                else
                    _nTxQDepth = 0;

                if (_nTxQDepth <= 1)
                    _nTxQDeepest = 0;
            }
        }

        #region ILink Members

        /// <summary>
        /// </summary>
        public override uint LinkAddress
        {
            // Devices are addressed by IP, so the numeric link-address and port properties return
            // fixed values and their setters discard input.
            get => 0;
            set { }
        }

        /// <summary>
        /// </summary>
        public override uint LinkBroadcastAddress => 0xff;

        /// <summary>
        /// </summary>
        public override bool PeekBytes
        {
            set { }
        }

        /// <summary>
        /// </summary>
        public override string Port
        {
            get => "";
            set { }
        }

        /// <summary>
        /// </summary>
        public override int Rate
        {
            get => 0;
            set { }
        }

        /// <summary>
        /// </summary>
        public override bool TransmitBusy => false;

        /// <summary>
        /// Returns true only when a stream exists for the address, is non-null and reports
        /// Connected. An empty dictionary short-circuits to false.
        /// </summary>
        public override bool HasDeviceConnection(IPAddress address)
        {
            if (_htStreams == null || _htStreams.Count == 0)
                return false;

            if (!_htStreams.ContainsKey(address))
                return false;

            var oTcpstream = _htStreams[address];
            if (oTcpstream == null)
                return false;

            if (oTcpstream.Connected)
                return true;
            else 
                return false;
        }

        /// <summary>
        /// linkAdress is the host-order integer form of an IPv4 address. IPAddress.Parse reads a
        /// bare decimal number as a whole 32-bit address, so 3232235786 parses back to
        /// 192.168.1.10. Only a disconnect has an effect here: it drops every queued transmit and
        /// receive message for that device.
        /// </summary>
        public override void ChangeDeviceConnection(uint linkAdress, bool connect)
        {
            IPAddress dest = IPAddress.Parse(linkAdress.ToString());
            if (!connect)
            {
                FlushDeviceFromQueues(dest);
            }
        }

        public override bool CheckLinkAddress(uint uLinkAddr)
        {
            // At the moment there is only one OIP Link. This function returns true if the link address is a valid
            // address for any of the OIP Links.
            return true;
        }

        public override void ConnectToDevice(IPAddress remoteAddress, IPAddress localAddress, int port)
        {
            cTcpStream oTcpstream;

            // Any existing stream for the address is closed, disposed and removed first, so each
            // connect starts from a fresh stream.
            if (_htStreams.ContainsKey(remoteAddress))
            {
                oTcpstream = _htStreams[remoteAddress];
                oTcpstream.Disconnect();
                oTcpstream.Dispose();
                _htStreams.TryRemove(remoteAddress, out _);
            }

            if (_htStreams.ContainsKey(remoteAddress))
            {
                oTcpstream = _htStreams[remoteAddress];
            }
            else
            {
                // The stream is put in the dictionary and its connected event hooked before
                // Connect is called. Stream_StreamConnectedEvent looks the stream up by address
                // and ignores any address it cannot find.
                oTcpstream = new cTcpStream();
                _htStreams.TryAdd(remoteAddress, oTcpstream);
                oTcpstream.StreamConnectedEvent += Stream_StreamConnectedEvent;
            }

            oTcpstream.Connect(remoteAddress, localAddress, port);
        }

        public override void DisconnectFromDevice(IPAddress remoteAddress)
        {
            if (!_htStreams.ContainsKey(remoteAddress))
                return;

            var oTcpstream = _htStreams[remoteAddress];

            oTcpstream?.Disconnect();
            oTcpstream?.Dispose();
            _htStreams.TryRemove(remoteAddress, out _);
        }

        /// <summary>
        /// Returns 0 without waiting when another thread holds the receive lock or the queue is
        /// empty, so callers poll. Otherwise one message is dequeued: a failed-send marker gives
        /// the disconnect error state, a data frame gives 1, a net-command frame gives the
        /// net-command state, and any other frame type leaves the result at 0. aby stays a 1-byte
        /// placeholder unless frame data is returned.
        /// </summary>
        public override int GetMessage(out byte[] aby, out uint uDevLinkAddress, out uint uRxSeq)
        {
            var nGetMessageResult = 0;
            aby = new byte[1];
            uDevLinkAddress = 0;
            uRxSeq = 0;
            if (!Monitor.TryEnter(_qReceive))
                return 0;

            try
            {
                if (_qReceive.Count > 0)
                {
                    var RxMsg = _qReceive.Dequeue();
                    // A failed send surfaces as a disconnect error for that device, and
                    // uDevLinkAddress names the device that failed.
                    if (RxMsg.bDevFailed)
                    {
                        nGetMessageResult = (int)LinkCommunicationStates.STATE_DEVERROR_DISCONNECT_LINKID;
                        uDevLinkAddress =
                            (uint)BitConverter.ToInt32(RxMsg.DeviceIpAddress.GetAddressBytes(), 0);
                        uDevLinkAddress = (uint)IPAddress.NetworkToHostOrder((int)uDevLinkAddress);
                    }
                    else 
                    {
                        aby = RxMsg.abyData;
                        uDevLinkAddress =
                            (uint)BitConverter.ToInt32(RxMsg.DeviceIpAddress.GetAddressBytes(), 0);
                        uDevLinkAddress = (uint)IPAddress.NetworkToHostOrder((int)uDevLinkAddress);

                        if (RxMsg.FrameType == OIP_DATA_FRAME)
                        {
                            nGetMessageResult = 1;
                        }
                        else if (RxMsg.FrameType == OIP_NETCOMMAND_FRAME)
                        {
                            nGetMessageResult = (int)LinkCommunicationStates.STATE_ETHERNET_NET_COMMAND;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and reported as 0, the same result as having no message.
                LoggingProvider.Log(e);
                nGetMessageResult = 0;
            }
            finally
            {
                Monitor.Exit(_qReceive);
            }

            return nGetMessageResult;
        }

        public override uint GetRandomLinkAddress()
        {
            return 0;
        }

        public override bool GetTestByte(out byte by)
        {
            by = 0;
            return false;
        }

        public override void GoOffline()
        {
            // The daemon timer is unhooked and stopped first so it cannot restart the transmit
            // thread while the link shuts down.
            tmrTransmitThreadDaemon.Elapsed -= TmrTransmitThreadDaemon_Elapsed;
            tmrTransmitThreadDaemon.Stop();

            // The streams are copied into a list first, so removal runs over a fixed snapshot of
            // the dictionary.
            var streams = new List<cTcpStream>();
            foreach (var stream in _htStreams.Values)
            {
                streams.Add(stream);
            }

            foreach (var stream in streams)
            {
                RemoveStream(stream);
            }

            // TransmitLoop checks this flag at the top of each pass, so the thread ends after its
            // current pass; an idle pass waits at most 100 ms.
            killThreads = true;
            Dispose();
        }

        public override bool GoOnline()
        {
            // This event must exist before any send, because PushTransmit signals it and
            // TransmitLoop waits on it.
            _txQueueEvent = new AutoResetEvent(false);

            // Messages left over from an earlier session are discarded.
            while (_qReceive.Count > 0)
            {
                _qReceive.Dequeue();
            }

            while (_qTransmit.Count > 0)
            {
                _qTransmit.Dequeue();
            }

            // Any earlier transmit thread is stopped before the flag is cleared and a new thread
            // is started, so only one loop drains the queue.
            KillTransmitThread();
            killThreads = false;

            tmrProgress.Interval = PROGRESS_PERIOD;
            tmrProgress.Elapsed += new ElapsedEventHandler(TmrProgress_Elapsed);
            tmrProgress.Enabled = true;

            CreateAndStartTransmitThread();

            // Every 5 seconds the daemon checks the transmit thread and recreates it if it is no
            // longer alive.
            tmrTransmitThreadDaemon.Interval = 5000;
            tmrTransmitThreadDaemon.Elapsed += new ElapsedEventHandler(TmrTransmitThreadDaemon_Elapsed);
            tmrTransmitThreadDaemon.Start();

            try
            {
                return true;
            }
            catch (Exception e)
            {
                LoggingProvider.Log(e);
                GoOffline();
                return false;
            }
        }

        private void KillTransmitThread()
        {
            if (_txQueueThread != null)
            {
                _txQueueThread.Abort();
                // Waits at most 100 ms for the aborted thread before dropping the reference.
                _txQueueThread.Join(100);
                _txQueueThread = null;
            }
        }

        private void CreateAndStartTransmitThread()
        {
            // This is a background thread, so it does not keep the process alive on exit.
            _txQueueThread = new Thread(TransmitLoop)
            {
                IsBackground = true,
                Name = "TxQueueThread"
            };
            _txQueueThread.Start();
        }

        private void TmrTransmitThreadDaemon_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_txQueueThread != null && _txQueueThread.IsAlive == false)
            {
                LoggingProvider.Log(Resources.String36);
                KillTransmitThread();
                CreateAndStartTransmitThread();
            }
        }

        public override void SendLL(byte[] abyMsgData, uint linkAdress, uint seqUnused, DeliveryServices service, int MiscUnused, string tag)
        {
            sQMessage MsgOip = new sQMessage();
            // Messages with service 0 are dropped. Others have their numeric link address turned
            // back into an IPAddress and are queued as data frames that count toward transmit
            // depth. A non-blank tag only adds console trace lines.
            if (service == 0)
            {
                return;
            }
            MsgOip.abyData = abyMsgData;
            MsgOip.DeviceIpAddress = IPAddress.Parse(linkAdress.ToString());
            MsgOip.FrameType = OIP_DATA_FRAME;
            MsgOip.Tag = tag;

            if (!string.IsNullOrWhiteSpace(tag))
            {
                Console.WriteLine("cLinkOip.SendLL: " + tag + "\r\n");
            }

            PushTransmit(MsgOip, true);
        }

        public override void SendNetCommand(byte command, IPAddress address, bool guaranteed = false, bool priority = false)
        {
            // Queues a one-byte net-command frame that is not counted in transmit depth. The
            // guaranteed and priority arguments are not used.
            sQMessage MsgOip = new sQMessage();
            var commandbuffer = new[] { command };

            MsgOip.DeviceIpAddress = address;
            MsgOip.abyData = commandbuffer;
            MsgOip.FrameType = OIP_NETCOMMAND_FRAME;
            PushTransmit(MsgOip, false);
        }

        #endregion

        private void CreateLinkFrame(IPAddress devaddress, byte[] abyPayload, byte byFrameType, out byte[] abyMsgData)
        {
            // Writes header and payload into a memory stream and returns the bytes. The delimiter
            // chars go through BinaryWriter's default UTF-8 encoding at one byte each, filling
            // offsets 0–3. abyMsgData stays null when the device has no stream, the stream is not
            // connected, its local endpoint is unknown, or an exception is logged.
            abyMsgData = null;
            try
            {
                using (Stream stream = new MemoryStream())
                {
                    BinaryWriter binarywriter = new BinaryWriter(stream);
                    BinaryReader binaryreader = new BinaryReader(stream);
                    var len = new byte[2];
                    var frameType = new byte[1];

                    frameType[0] = byFrameType;
                    var abyLen = abyPayload?.Length ?? 0;

                    binarywriter.Write(OIP_DELIM.ToCharArray());
                    EncodeAndStreamOip(frameType, 1, binarywriter);

                    EncodeAndStreamOip(new byte[2], 2, binarywriter); //Reserved  field. Currently unused.

                    // The device's own address is written at offsets 7–10 and this end's local
                    // endpoint address at offsets 11–14. Only the first 4 address bytes are
                    // written, which is the whole address for IPv4.
                    var sourceaddress = devaddress.GetAddressBytes();
                    EncodeAndStreamOip(sourceaddress, 4, binarywriter);

                    if (!_htStreams.ContainsKey(devaddress))
                    {
                        LoggingProvider.Log(string.Format("cLinkOip.CreateLinkFrame: device IP address not found in streams collection: '{0}'", devaddress));
                        return;
                    }

                    var stream_ = _htStreams[devaddress];
                    if (stream_ == null || !stream_.Connected)
                    {
                        return;
                    }

                    if (stream_.LocalEndPointIP == null)
                    {
                        return;
                    }

                    var destaddr = stream_.LocalEndPointIP.GetAddressBytes();
                    EncodeAndStreamOip(destaddr, 4, binarywriter);
                    // The length is little-endian: a 300-byte payload writes 0x2C and then 0x01.
                    // Only the low 16 bits are kept.
                    len[0] = (byte)abyPayload.Length;
                    len[1] = (byte)(abyPayload.Length >> 8);
                    EncodeAndStreamOip(len, 2, binarywriter);

                    EncodeAndStreamOip(abyPayload, abyLen, binarywriter);

                    // Rewinds the stream and reads back everything written, giving 17 bytes plus
                    // the payload length.
                    stream.Seek(0, SeekOrigin.Begin);
                    abyMsgData = binaryreader.ReadBytes((int)stream.Length);
                    binarywriter.Flush();
                }
            }
            catch (Exception e)
            {
                LoggingProvider.Log(e);
            }
        }

        private void EncodeAndStreamOip(byte[] abyData, int nLength, BinaryWriter bw)
        {
            // Writes the first nLength bytes one at a time. An nLength larger than the array
            // throws, and CreateLinkFrame logs the exception.
            for(int i=0; i<nLength; i++ )
            {
                bw.Write(abyData[i]);
            }
        }

        private void FlushDeviceFromQueues(IPAddress ipAddress)
        {
            // The boolean results are ignored because FlushQueue has already logged any exception.
            if(!FlushQueue(ipAddress, _qTransmit)) { /* ignored */ }
            if (!FlushQueue(ipAddress, _qReceive)) { /* ignored */ }
        }

        private bool FlushQueue(IPAddress ipAddress, Queue<sQMessage> queue)
        {
            // Empties the queue into a list and puts back everything except messages for
            // ipAddress, so the remaining messages keep their order. Returns false only when an
            // exception was logged. An empty queue returns true without taking the lock.
            if (queue.Count > 0)
            {
                Monitor.Enter(queue);
                try
                {
                    List<sQMessage> messages = new List<sQMessage>();
                    while (queue.Count > 0)
                    {
                        messages.Add(queue.Dequeue());
                    }
                    foreach (sQMessage message in messages)
                    {
                        if (Equals(message.DeviceIpAddress, ipAddress))
                            continue;    //skip this message
                        else
                            queue.Enqueue(message);
                    }
                }
                catch (Exception e)
                {
                    LoggingProvider.Log(e);
                    return false;
                }
                finally
                {
                    Monitor.Exit(queue);
                }
            }
            return true;
        }

        private void PushRxMessage(sQMessage RxMsg)
        {
            // Waits up to 1.5 seconds for the receive lock; if the lock cannot be had, the message
            // is dropped.
            if (Monitor.TryEnter(_qReceive, 1500))
            {
                try
                {
                    _qReceive.Enqueue(RxMsg);
                }
                catch (Exception e)
                {
                    LoggingProvider.Log(e);
                }
                finally
                {
                    Monitor.Exit(_qReceive);
                }
            }
            else
            {
                // ignored
            }
        }

        private AutoResetEvent _txQueueEvent;

        private void PushTransmit(sQMessage Tmsg, bool includeInProgress)
        {
            // Enqueues under the transmit lock and signals the event only after releasing it, so
            // the woken transmit thread can take the lock at once.
            Monitor.Enter(_qTransmit);

            if (!string.IsNullOrWhiteSpace(Tmsg.Tag))
            {
                Console.WriteLine("cLinkOip.PushTransmit (entered): " + Tmsg.Tag + "\r\n");
            }

            try
            {
                _qTransmit.Enqueue(Tmsg);
                if (!string.IsNullOrWhiteSpace(Tmsg.Tag))
                {
                    Console.WriteLine("cLinkOip.PushTransmit (_qTransmit.Enqueued): " + Tmsg.Tag + "\r\n");
                }

                //if *is* broadcast message
                if (Tmsg.DeviceIpAddress.Equals(_broadcastIPAddress))
                    return;

                // Only counted messages raise the depth and the high-water mark. The progress
                // timer brings the depth back down.
                if (includeInProgress)
                {
                    _nTxQDepth++;
                    if (_nTxQDepth > _nTxQDeepest)
                        _nTxQDeepest = _nTxQDepth;
                }
            }
            catch (Exception e)
            {
                LoggingProvider.Log(e);
            }
            finally
            {
                Monitor.Exit(_qTransmit);
                if (!string.IsNullOrWhiteSpace(Tmsg.Tag))
                {
                    Console.WriteLine("cLinkOip.PushTransmit (Exit): " + Tmsg.Tag + "\r\n");
                }
            }

            try
            {
                _txQueueEvent.Set();
                if (!string.IsNullOrWhiteSpace(Tmsg.Tag))
                {
                    Console.WriteLine("cLinkOip.PushTransmit (_txQueueEvent.Set()): " + Tmsg.Tag + "\r\n");
                }
            }
            catch (Exception e)
            {
                LoggingProvider.Log(e);
            }
        }

        private void RemoveStream(cTcpStream stream)
        {
            // Looks the stream up by its remote endpoint address and removes it through the
            // address overload. A null stream, or one no longer registered, is ignored.
            if (stream != null)
            {
                if (_htStreams.ContainsKey(stream.RemoteEndPointIP))
                {
                    RemoveStream(stream.RemoteEndPointIP);
                }
            }
        }

        private void RemoveStream(IPAddress address)
        {
            if(!_htStreams.TryGetValue(address, out var stream))
                return;

            // The connected event is unhooked before Disconnect so this link gets no further
            // notices from a stream it is discarding.
            stream.StreamConnectedEvent -= Stream_StreamConnectedEvent;
            stream.Disconnect();
            stream.Dispose();
        
            _htStreams.TryRemove(address, out _);
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed from builds that
        /// do not define DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void SendDebugMessage(string str)
        {
            // Write to Log File
            LoggingProvider.Log(str);

            try
            {
            }
            catch (Exception e)
            {
                LoggingProvider.Log(e);
            }
        }

        private bool SendtoStream(byte[] aby, IPAddress address)
        {
            // Returns false when no stream is registered for the address or when SendTcpBytes
            // throws. Otherwise the result of SendTcpBytes is returned.
            if (_htStreams == null || _htStreams.Count == 0)
                return false;

            if (!_htStreams.ContainsKey(address))
                return false;

            var oTcpstream = _htStreams[address];
            if (oTcpstream == null)
                return false;

            try
            {
                return oTcpstream.SendTcpBytes(aby);
            }
            catch (Exception e)
            {
                LoggingProvider.Log(e);
                var errorMessage = e.Message;
                if (string.Compare(errorMessage, Resources.String43, StringComparison.InvariantCulture) == 0)
                {
                }
                else
                {
                }
                return false;
            }
        }

        private void Stream_StreamConnectedEvent(bool connected, IPAddress ipaddress)
        {
            // Connection changes reach GetMessage readers as net-command frames from the device:
            // byte 67 for a new connection and byte 68 for a disconnect.
            if (!_htStreams.ContainsKey(ipaddress))
                return;

            var stream = _htStreams[ipaddress];
            if (stream == null)
                return;

            var MsgOip = new sQMessage
            {
                DeviceIpAddress = ipaddress,
                FrameType = OIP_NETCOMMAND_FRAME
            };

            if (connected)
            {
                //Connected
                stream.OnRxBytes -= Tcpstream_OnRxBytes;
                // Removing the handler before adding it keeps exactly one receive handler
                // attached, even if the connected event fires more than once.
                stream.OnRxBytes += Tcpstream_OnRxBytes;
                MsgOip.abyData = new byte[] { 67 };
                PushRxMessage(MsgOip);
            }
            else
            {
                //Disconnected
                if (stream.Connected)
                {
                    MsgOip.abyData = new byte[] { 68 };
                    PushRxMessage(MsgOip);
                }
            }
        }

        private long recvCount;
        private void Tcpstream_OnRxBytes(sQMessage RxMsg)
        {
            // Every received message goes straight to the receive queue, and recvCount counts
            // them.
            recvCount++;

            PushRxMessage(RxMsg);
        }

        /// <summary>
        /// Reused for each outgoing frame; only the transmit thread writes it.
        /// </summary>
        private byte[] abySend;

        private bool killThreads = false;
        private void TransmitLoop()
        {
            // Runs until killThreads is set. Each pass takes one message if the transmit lock can
            // be had within 10 ms and sends it; when there is nothing to send, it waits until
            // PushTransmit signals or 100 ms pass.
            sQMessage TxMsg = new sQMessage();
            
            bool bSentLast = false;

            try
            {
                while (!killThreads)
                {
                    // Clearing the data at the start of each pass ensures a message is sent only
                    // once, even when nothing new is dequeued.
                    TxMsg.abyData = null;

                    if (_qTransmit.Count > 0)
                    {
                        bool lockTaken = false;
                        try
                        {
                            lockTaken = Monitor.TryEnter(_qTransmit, 10);
                            // A missed lock just starts the next pass, which tries again.
                            if (!lockTaken)
                                continue;

                            TxMsg = _qTransmit.Dequeue();
                            if (!string.IsNullOrWhiteSpace(TxMsg.Tag))
                            {
                                Console.WriteLine("cLinkOip.TransmitLoop (De-Q): " + TxMsg.Tag + "\r\n");
                            }
                        }
                        catch (Exception e)
                        {
                            LoggingProvider.Log(e);
                        }
                        finally
                        {
                            if (lockTaken)
                                Monitor.Exit(_qTransmit);
                            if (!string.IsNullOrWhiteSpace(TxMsg.Tag))
                            {
                                Console.WriteLine("cLinkOip.TransmitLoop (_qTransmit.Exit): " + TxMsg.Tag + "\r\n");
                            }
                        }
                    }

                    //TX
                    if (TxMsg.abyData != null)
                    {
                        //Send
                        byte[] byMsgData = TxMsg.abyData;

                        var deviceaddress = TxMsg.DeviceIpAddress;

                        CreateLinkFrame(deviceaddress, byMsgData, (byte)TxMsg.FrameType, out abySend);

                        // A failed send queues a failed-device marker for GetMessage and drops
                        // every other message still queued for the same address, comparing
                        // addresses by their string form.
                        if (!SendtoStream(abySend, deviceaddress))
                        {                          
                            //Tx Failed
                            sQMessage FailedTx = new sQMessage();
                            FailedTx.bDevFailed = true;
                            FailedTx.DeviceIpAddress = TxMsg.DeviceIpAddress;
                            PushRxMessage(FailedTx);

                            if (_qTransmit.Count > 0)
                            {
                                try
                                {
                                    Monitor.Enter(_qTransmit);
                                    //remove all message to this lost device
                                    List<sQMessage> messages = new List<sQMessage>();
                                    while (_qTransmit.Count > 0)
                                    {
                                    	messages.Add (_qTransmit.Dequeue());
                                    }
                                    foreach (sQMessage message in messages)
                                    {
                                        if (message.DeviceIpAddress.ToString() != deviceaddress.ToString())
                                            _qTransmit.Enqueue(message);
                                    }
                                }
                                catch (Exception e)
                                {
                                    LoggingProvider.Log(e);
                                }
                                finally
                                {
                                    Monitor.Exit(_qTransmit);
                                }
                            }
                        }
                        bSentLast = true;
                    }
                    else
                    {
                        if (bSentLast)
                        {
                            bSentLast = false;
                        }
                        _txQueueEvent.WaitOne(100, false);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception that escapes the loop ends the thread, and the daemon timer later
                // starts a new one.
                LoggingProvider.Log(e);
            }
        }
    }
}
