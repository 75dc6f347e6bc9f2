/*
 * Tests the legacy discovery and link classes over real loopback sockets, with each test playing
 * the device. The discovery tests bind a UDP socket on the discovery port and read the stack's
 * query to learn the NIC address. They answer with replies that Reply builds from length-prefixed
 * text and little-endian shorts. The link tests open a TcpListener on a free port, let cLinkOip
 * connect, then write and read raw frames on the accepted stream. Within and Poll turn the link's
 * asynchronous reports into waits bounded at five seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daltetia.GarsanixLib;
using Daltetia.IO;
using Daltetia.StackLib;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J6 legacy stack: discovery queries and "I am here" replies, and the $OIP link framing over TCP.
    /// App.config points discovery at 127.0.0.1 and port 62811 (StackLib.DiscoveryAddress / StackLib.DiscoveryPorts).
    /// </summary>
    public class StackLibTests
    {
        /// <summary>
        /// Must match the port the stack takes from its configuration, or the query never reaches
        /// the test's socket. By default xUnit runs the facts of one class one after another, so
        /// the two tests that bind this port don't clash.
        /// </summary>
        const int DiscoveryPort = 62811;

        /// <summary>
        /// Low byte first, so 3544 (0x0DD8) goes out as D8 0D.
        /// </summary>
        static void Short(BinaryWriter w, short value) { w.Write((byte)value); w.Write((byte)(value >> 8)); }

        /// <summary>
        /// One length byte, then the ASCII bytes with no terminator; "X4" becomes 02 58 34.
        /// </summary>
        static void Text(BinaryWriter w, string text) { w.Write((byte)text.Length); w.Write(Encoding.ASCII.GetBytes(text)); }

        /// <summary>A reply as a device sends it: delimiter, type, port, address, flags, handle, names, then the extended fields.</summary>
        static byte[] Reply(string delim, string type, string hostName, byte flags0, byte netCon, params short[] tail)
        {
            using var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Delimiter and type fill bytes 0 to 6, which puts the port at 7–8, the node address
            // at 9–12, the flags at 13–16 and the handle at 17–20. The second test patches the
            // reply at these offsets.
            w.Write(Encoding.ASCII.GetBytes(delim + type));
            w.Write(new byte[] { 0x72, 0x17 });                  // port 6002, little-endian
            w.Write(new byte[] { 10, 1, 2, 3 });                 // node address
            // The first test sets flags0 to 1 for a reply that must not be reported.
            w.Write(new byte[] { flags0, 0, 0, 0 });
            // Read as a little-endian uint these bytes give 0x12340000, the handle the first test
            // asserts.
            w.Write(new byte[] { 0x00, 0x00, 0x34, 0x12 });      // handle: the upper two bytes count
            Text(w, hostName);
            Text(w, "Amp\0\0");
            // The two accepted replies differ here, 2 against 1, and their tails are checked
            // against different fields.
            w.Write(netCon);
            Text(w, "Stage Left");
            Text(w, "X4");
            foreach (var value in tail) Short(w, value);
            return ms.ToArray();
        }

        /// <summary>
        /// Polls once straight away, then every 10 ms until done holds or the time runs out. Either
        /// way it returns the last value, so a timeout surfaces as a failing assertion rather than
        /// an exception.
        /// </summary>
        static T Within<T>(int milliseconds, Func<T> poll, Func<T, bool> done)
        {
            var clock = Stopwatch.StartNew();
            var value = poll();
            while (!done(value) && clock.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(10);
                value = poll();
            }
            return value;
        }

        [Fact]
        public void Discovery_queries_the_configured_address_and_reports_each_accepted_reply_ignoring_foreign_ones()
        {
            // Bound to the configured address and port, so this socket receives the stack's query.
            using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, DiscoveryPort));
            device.Client.ReceiveTimeout = 5000;
            var found = new List<EthernetNode>();
            using var discover = new cEthernetDeviceDiscover("Ethernet");
            discover.NodeFoundEvent += n => { lock (found) found.Add(n); };

            discover.StartContinuousDiscovery();
            var from = new IPEndPoint(IPAddress.Any, 0);
            // Blocks up to the 5 s receive timeout and records the sender in from.
            var query = device.Receive(ref from);

            // The query is "$DDPWUC", four bytes of NIC address and four zero bytes: 7 + 4 + 4 =
            // 15.
            Assert.Equal(15, query.Length);
            Assert.Equal("$DDPWUC", Encoding.ASCII.GetString(query, 0, 7));
            var nic = new IPAddress(query.Skip(7).Take(4).ToArray());
            Assert.Equal(from.Address, nic);
            Assert.Equal(new byte[4], query.Skip(11).ToArray());

            // Replies go back to the NIC's address on the discovery port, where the stack received
            // from.
            var stack = new IPEndPoint(nic, DiscoveryPort);
            foreach (var ignored in new[]
            {
                Reply("$DDX", "IAH", "PANELAAAA", 0, 2, 3544, 1530, 2, 3, 1),   // another header
                Reply("$DDP", "WUC", "PANELBBBB", 0, 2, 3544, 1530, 2, 3, 1),   // another host's query
                Reply("$DDP", "IAH", "PANELCCCC", 1, 2, 3544, 1530, 2, 3, 1),   // broadcast flag set
            })
                device.Send(ignored, ignored.Length, stack);
            var extended = Reply("$DDP", "IAH", "PANEL0A1B", 0, 2, 3544, 1530, 2, 3, 1);
            var older = Reply("$DDP", "IAH", "PANEL9999", 0, 1, 3123, 1400, 2, 4, 4, 50, 20);
            device.Send(extended, extended.Length, stack);
            device.Send(older, older.Length, stack);

            // Waits for two reports, then gives late reports 100 ms to arrive. Any of the three
            // rejected replies would push the count above 2.
            var nodes = Within(5000, () => { lock (found) return found.ToArray(); }, a => a.Length >= 2);
            Thread.Sleep(100);
            lock (found) Assert.Equal(2, found.Count);

            // The expected order is the order of sending, extended first.
            var a = nodes[0];
            // The host name "PANEL0A1B" must come back as "0A1B", and the node name "Amp\0\0"
            // without its trailing NULs.
            Assert.Equal("0A1B", a.LocalHostName);
            Assert.Equal("Amp", a.NodeName);
            Assert.Equal("6002", a.Port);
            Assert.Equal(IPAddress.Parse("10.1.2.3"), a.NodeIpAddress);
            Assert.Equal(nic, a.NicIpAddress);
            Assert.Equal(0x12340000u, a.NodeHandle);
            Assert.Equal(("Stage Left", "X4"), (a.DeviceName, a.ModelName));
            // With the network byte set to 2, the five tail shorts map in order to these five
            // fields.
            Assert.Equal(new short[] { 3544, 1530, 2, 3, 1 }, new[] { a.ModelNumber, a.FirmwareVersion, a.GarsanixProtocolType, a.InterfaceVersion, a.LindexType });

            var b = nodes[1];
            Assert.Equal("9999", b.LocalHostName);
            // With the byte set to 1, the tail's third short (2) is checked against no field.
            // InterfaceVersion 1 and LindexType -1 appear nowhere in the bytes.
            Assert.Equal(new short[] { 3123, 1400, 4, 4, 50, 20, 1, -1 },
                new[] { b.ModelNumber, b.FirmwareVersion, b.NumInputs, b.NumOutputs, b.NumDevicePresets, b.NumModulePresets, b.InterfaceVersion, b.LindexType });
        }

        /// <summary>
        /// 015's discovery over this stack (retail.1, from the Host's catalogs): a device of a model no OEM lists is reported
        /// found, unresolvable and without channels, for the supervisor's model check to refuse.
        /// </summary>
        [Fact]
        public void Stack_discovery_reports_a_device_of_a_model_no_oem_lists_as_unresolvable()
        {
            // The second argument makes the container thread-safe; the reply is heard on a receive
            // thread.
            using var container = new CompositionContainer(HostCatalog.Create(), true);
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            var discovery = container.GetExports<IDeviceDiscoveryService, IDeviceDiscoveryServiceMetaData>()
                .Single(s => s.Metadata.Name == "garsanix.physical.device.discovery.retail.1").Value;
            IDeviceDiscoveredInfo found = null;
            var heard = new ManualResetEventSlim();
            discovery.DeviceFound += (s, e) => { found = e; heard.Set(); };
            using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, DiscoveryPort));
            device.Client.ReceiveTimeout = 5000;

            discovery.Start();
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var query = device.Receive(ref from);
                // Bytes 7–10 of the query hold the NIC address.
                var nic = query.Skip(7).Take(4).ToArray();
                var reply = Reply("$DDP", "IAH", "PANEL0A1B", 0, 2, 3544, 1530, 2, 3, 1);
                reply[9 + 3] = (byte)(nic[3] ^ 1);
                Array.Copy(nic, 0, reply, 9, 3);   // node address: the NIC's neighbour
                device.Send(reply, reply.Length, new IPEndPoint(new IPAddress(nic), DiscoveryPort));

                // Model 3544 is the model the test expects no OEM to list, so it should be
                // reported as unresolvable with zero output channels.
                Assert.True(heard.Wait(5000), "the device was not reported");
                Assert.Equal(3544, found.ModelNo);
                Assert.True(found.IsUnresolvable);
                Assert.Equal(0, found.OutputChannelCount);
            }
            finally { discovery.Stop(); }
        }

        /// <summary>
        /// Waits until GetMessage returns the wanted code and hands back the data and address from
        /// the last call. As the assertions use them, 0 means nothing yet, 1 data, 2 a disconnect
        /// error and 3 a net command.
        /// </summary>
        static int Poll(cLinkOip link, int result, out byte[] data, out uint address)
        {
            byte[] d = null;
            uint a = 0;
            var got = Within(5000, () => link.GetMessage(out d, out a, out _), r => r == result);
            data = d;
            address = a;
            return got;
        }

        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                // A closed stream ends the loop early and leaves the rest of the buffer zero. A
                // read that times out throws instead.
                if (n == 0) break;
                read += n;
            }
            return buffer;
        }

        [Fact]
        public void Link_reports_the_connection_reassembles_a_split_frame_and_sends_data_frames_in_oip_layout()
        {
            // Port 0 lets the system pick a free port, which is read back on the next lines.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var link = new cLinkOip();
            TcpClient device = null;
            try
            {
                Assert.True(link.GoOnline());
                // Accepting starts before the link connects, so the connection is taken as soon as
                // it arrives.
                var accept = listener.AcceptTcpClientAsync();
                link.ConnectToDevice(IPAddress.Loopback, IPAddress.Loopback, port);
                Assert.True(accept.Wait(5000));
                device = accept.Result;
                var wire = device.GetStream();
                wire.ReadTimeout = 5000;
                const uint loopback = 0x7F000001;

                // Right after connecting, the link reports code 3 with a single byte and the
                // device's address.
                Assert.Equal((int)LinkCommunicationStates.STATE_ETHERNET_NET_COMMAND, Poll(link, 3, out var notice, out var from));
                Assert.Equal(new byte[] { 67 }, notice);
                Assert.Equal(loopback, from);
                Assert.True(link.HasDeviceConnection(IPAddress.Loopback));

                // Two stray bytes, then a frame whose payload arrives in a second read.
                var payload = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
                // The frame is "$OIPD", two zero bytes, two four-byte address fields, a
                // little-endian length (20) and the payload: 5 + 12 + 20 = 37 bytes.
                var frame = Encoding.ASCII.GetBytes("$OIPD").Concat(new byte[] { 0, 0, 9, 9, 9, 9, 127, 0, 0, 1, 20, 0 }).Concat(payload).ToArray();
                // The first write carries two stray bytes, the 17-byte header and the first 5
                // payload bytes.
                var first = new byte[] { 0x55, 0xAA }.Concat(frame.Take(22)).ToArray();
                wire.Write(first, 0, first.Length);
                wire.Flush();
                Thread.Sleep(150);
                // The link must skip the stray bytes and hold the incomplete frame without
                // reporting anything yet.
                Assert.Equal(0, link.GetMessage(out _, out _, out _));
                wire.Write(frame, 22, frame.Length - 22);

                Assert.Equal(1, Poll(link, 1, out var data, out from));
                Assert.Equal(payload, data);
                Assert.Equal(loopback, from);

                link.SendLL(new byte[] { 0xA1, 0xB2, 0xC3 }, loopback, 0, DeliveryServices.DSVC_QUICK, 0, null);
                // An outgoing frame is the 17-byte header plus the 3-byte payload, 20 bytes in
                // all.
                var sent = ReadExactly(wire, 20);
                Assert.Equal("$OIPD", Encoding.ASCII.GetString(sent, 0, 5));
                // Both address fields are loopback here, and the length is 3, low byte first.
                Assert.Equal(new byte[] { 0, 0, 127, 0, 0, 1, 127, 0, 0, 1, 3, 0, 0xA1, 0xB2, 0xC3 }, sent.Skip(5).ToArray());
            }
            finally
            {
                link.GoOffline();
                device?.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void Link_sends_again_after_going_offline_and_back_online()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var link = new cLinkOip();
            TcpClient device = null;
            try
            {
                Assert.True(link.GoOnline());
                // Going offline and then online again must leave the link able to connect and
                // send.
                link.GoOffline();
                Assert.True(link.GoOnline());
                var accept = listener.AcceptTcpClientAsync();
                link.ConnectToDevice(IPAddress.Loopback, IPAddress.Loopback, port);
                Assert.True(accept.Wait(5000));
                device = accept.Result;
                var wire = device.GetStream();
                wire.ReadTimeout = 5000;
                Assert.Equal((int)LinkCommunicationStates.STATE_ETHERNET_NET_COMMAND, Poll(link, 3, out _, out _));

                link.SendLL(new byte[] { 0xA1 }, 0x7F000001, 0, DeliveryServices.DSVC_QUICK, 0, null);
                // The 17-byte header plus one payload byte, which sits at index 17.
                var sent = ReadExactly(wire, 18);
                Assert.Equal("$OIPD", Encoding.ASCII.GetString(sent, 0, 5));
                Assert.Equal(0xA1, sent[17]);
            }
            finally
            {
                link.GoOffline();
                device?.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void Link_reports_a_failed_send_with_the_address_of_the_device()
        {
            var link = new cLinkOip();
            try
            {
                Assert.True(link.GoOnline());
                const uint absent = 0x0A000063;     // 10.0.0.99: no connection to it

                link.SendLL(new byte[] { 0xA1 }, absent, 0, DeliveryServices.DSVC_QUICK, 0, null);

                // With no connection to that address, the send is reported as code 2 and carries
                // the address it was meant for.
                Assert.Equal((int)LinkCommunicationStates.STATE_DEVERROR_DISCONNECT_LINKID, Poll(link, 2, out _, out var from));
                Assert.Equal(absent, from);
            }
            finally
            {
                link.GoOffline();
            }
        }
    }
}
