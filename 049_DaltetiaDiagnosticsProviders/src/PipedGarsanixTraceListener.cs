/*
 * Forwards device messages to a separate tracer process over local named pipes, exported as one
 * shared instance. The constructor boots the tracer app; if it is missing, both writer delegates
 * stay no-ops and no queues or consumer tasks are created. Otherwise each writer turns the device
 * and message fields into a trace item and adds it to its own blocking queue. A background task
 * per queue serializes each item with BinaryFormatter and sends it over a new pipe connection. A
 * connection timeout sets a shared flag that makes the consumers discard queued items until a
 * queue runs empty.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Daltetia.IO;
using Daltetia.GarsanixLib;

namespace Daltetia.Diagnostics.Providers
{
    [Export(typeof(IGarsanixTraceListener))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class PipedGarsanixTraceListener : IGarsanixTraceListener
    {
        /// <summary>
        /// Writers are invoked per message and are swapped for no-ops in Stop, so later calls never
        /// reach Add on a queue that has been completed.
        /// </summary>
        private Action<IDeviceInfo, sMsg> _writeBin;
        private Action<IDeviceInfo, sMsg> _writeScalie;

        private readonly BlockingCollection<GarsanixBinaryMessageTraceItem> _binaryQueue;
        private readonly BlockingCollection<GarsanixScalarMessageTraceItem> _scalarQueue;
        private Task _consumeBinTask;
        private Task _consumeScaliesTask;
        /// <summary>
        /// Set by Send on any connect timeout and cleared by either consumer loop, so a timeout on
        /// one pipe also pauses sending on the other.
        /// </summary>
        private bool _timedOut;
        /// <summary>
        /// One counter feeds the Index of both item kinds, so scalar and binary items share a
        /// single running sequence.
        /// </summary>
        private int _index;
        private TracerApp _tracerApp;

        public void Stop()
        {
            _writeBin = (device, message) => { };
            _writeScalie = (device, message) => { };
            // The queues are null when the tracer app was missing, hence the null-conditional
            // calls.
            _scalarQueue?.CompleteAdding();
            _binaryQueue?.CompleteAdding();
        }

        public PipedGarsanixTraceListener()
        {
            _tracerApp = new TracerApp();
            _tracerApp.Boot();

            _writeBin = (device, message) => { };
            _writeScalie = (device, message) => { };

            // Returning here leaves both queues null and starts no consumers, so the no-op writers
            // above are the only path.
            if (_tracerApp.TraceAppMissing)
            {
                return;
            }

            // For binary items the byte count comes from the message Parameter and the payload
            // from Data.
            _writeBin =
                (device, message) =>
                    _binaryQueue.Add(new GarsanixBinaryMessageTraceItem
                    {
                        TimeIndex = DateTime.Now.Ticks,
                        Index = _index++,
                        ObjectNumber = message.Destination,
                        DeviceHandle = device.DeviceHandle,
                        DeviceName = device.DeviceName,
                        ModelNo = device.ModelNo,
                        InterfaceNo = device.InterfaceNo,
                        MethodNumber = message.Mindex,
                        Payload = message.Data,
                        DataType = message.DataType,
                        NumBytes = message.Parameter
                    });

            _writeScalie =
                (device, message) => _scalarQueue.Add(new GarsanixScalarMessageTraceItem
                {
                    TimeIndex = DateTime.Now.Ticks,
                    Index = _index++,
                    Destination = message.Destination,
                    DeviceHandle = device.DeviceHandle,
                    DeviceName = device.DeviceName,
                    ModelNo = device.ModelNo,
                    InterfaceNo = device.InterfaceNo,
                    MethodNumber = message.Mindex,
                    Payload = message.Parameter,
                    DataType = message.DataType
                });

            // The writer lambdas read these fields only when they are called, so creating the
            // queues after assigning the writers is fine.
            _binaryQueue = new BlockingCollection<GarsanixBinaryMessageTraceItem>();
            _scalarQueue = new BlockingCollection<GarsanixScalarMessageTraceItem>();

            _consumeBinTask = Task.Factory.StartNew(SendBinaryItems);
            _consumeScaliesTask = Task.Factory.StartNew(SendScalarItems);
        }

        public void Recieved(IDeviceInfo device, sMsg message) => _writeScalie(device, message);

        private void SendScalarItems()
        {
            var timedOut = false;
            var serializer = new BinaryFormatter();
            // The loop ends once CompleteAdding has been called and the queue is drained.
            foreach (var item in _scalarQueue.GetConsumingEnumerable())
            {
                // Drop mode: after a timeout the next item only switches this local flag on and is
                // skipped. Later items are skipped while more remain queued; the item that leaves
                // the queue empty clears the shared flag and is also skipped, and the item after
                // that is sent.
                if (timedOut)
                {
                    timedOut = _scalarQueue.Count != 0;
                    if (!timedOut)
                        _timedOut = false;
                    continue;
                }

                if (_timedOut)
                {
                    timedOut = true;
                    continue;
                }

                using (var memStream = new MemoryStream())
                {
                    serializer.Serialize(memStream, item);
                    Send(memStream.ToArray(), "garsanix.scalar.msg.rcvd");
                }
            }
        }

        private void SendBinaryItems()
        {
            var timedOut = false;
            var serializer = new BinaryFormatter();
            foreach (var item in _binaryQueue.GetConsumingEnumerable())
            {
                if (timedOut)
                {
                    timedOut = _binaryQueue.Count != 0;
                    if (!timedOut)
                        _timedOut = false;
                    continue;
                }

                if (_timedOut)
                {
                    timedOut = true;
                    continue;
                }
                using (var memStream = new MemoryStream())
                {
                    serializer.Serialize(memStream, item);
                    Send(memStream.ToArray(), "garsanix.blob.msg.rcvd");
                }
            }
        }

        /// <summary>
        /// Each item gets its own connection, which waits up to timeOut milliseconds, 1000 by
        /// default, for the tracer's pipe server.
        /// </summary>
        private void Send(byte[] buffer, string pipeName, int timeOut = 1000)
        {
            NamedPipeClientStream stream = null;
            try
            {
                stream = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.Asynchronous);
                stream.Connect(timeOut);
                // The write finishes asynchronously, and AsyncSend then owns the stream and
                // disposes it. Send therefore disposes the stream only when connecting or starting the write fails.
                stream.BeginWrite(buffer, 0, buffer.Length, AsyncSend, stream);
            }
            catch (TimeoutException)
            {
                // This flag makes both consumer loops discard items until their queues empty.
                _timedOut = true;
                stream?.Dispose();
            }
            catch (IOException)
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Completion callback of BeginWrite: it ends the write, flushes and disposes the stream
        /// whether the write succeeds or fails with an IO or timeout exception.
        /// </summary>
        private void AsyncSend(IAsyncResult iar)
        {
            NamedPipeClientStream stream = null;
            try
            {
                stream = (NamedPipeClientStream)iar.AsyncState;
                stream.EndWrite(iar);
                stream.Flush();
                stream.Dispose();
            }
            catch (IOException)
            {
                stream?.Dispose();
            }
            catch (TimeoutException)
            {
                stream?.Dispose();
            }
        }
    }
}
