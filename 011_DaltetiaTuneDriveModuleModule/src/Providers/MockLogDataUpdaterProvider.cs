using System;
using System.Linq;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// A virtual device has no amplifier writing logs, so this fills a channel's current,
    /// impedance and protection logs and its fault counters with simulated readings. They arrive
    /// through each entity's inbound binding, as a device's reply would.
    /// </summary>
    internal sealed class MockLogDataUpdaterProvider
    {
        /// <summary>
        /// Log blob header: a data type other than 48 and a non-zero shift, then one byte a slot.
        /// </summary>
        private const byte DataType = 1;
        private const byte Shift = 6;
        private const int SlotCount = 48;

        private static readonly Random Random = new Random();

        public void Update(EntityPickerProvider values)
        {
            Send(values.TryFetchOne<AmpCurrentLog>(), CreateLog(0.4, 0.3));
            Send(values.TryFetchOne<DriverImpedanceLog>(), CreateLog(0.5, 0.1));
            Send(values.TryFetchOne<AmpProtectLog>(), CreateLog(0.1, 0.1, belowZero: true));

            Send(values.TryFetchOne<AmpVhfShutdownCounter>());
            Send(values.TryFetchOne<AmpOvercurrentCounter>());
            Send(values.TryFetchOne<AmpDcFaultCounter>());
        }

        /// <summary>
        /// A wave around the level (0..1 of the log's range) with the given swing, newest slot
        /// last. A log whose range lies below zero (protection limiting) gets negative readings.
        /// </summary>
        private static byte[] CreateLog(double level, double swing, bool belowZero = false)
        {
            var phase = Random.NextDouble() * System.Math.PI * 2;
            var slots = Enumerable.Range(0, SlotCount)
                .Select(i => level + swing * System.Math.Sin(phase + i * System.Math.PI / 12))
                .Select(v => (byte)(sbyte)((belowZero ? -1 : 1) * System.Math.Max(0, System.Math.Min(1, v)) * 127));
            return new[] { DataType, Shift }.Concat(slots).ToArray();
        }

        private static void Send(EntityBase log, byte[] blob)
        {
            if (log?.InboundBinding is IInboundBlobBinding binding)
            {
                binding.Parse(new GarsanixBinaryMessageEventArgs
                {
                    ObjectNumber = log.ObjectNumber,
                    MethodNumber = log.MethodNumber,
                    LayerNumber = log.LayerNumber,
                    NumBytes = (short)blob.Length,
                    Payload = blob
                });
            }
        }

        private static void Send(EntityBase counter)
        {
            if (counter?.InboundBinding is IInboundScalarBinding binding)
            {
                binding.Parse(new GarsanixScalarMessageEventArgs
                {
                    ObjectNumber = counter.ObjectNumber,
                    MethodNumber = counter.MethodNumber,
                    LayerNumber = counter.LayerNumber,
                    Payload = (short)Random.Next(0, 4)
                });
            }
        }
    }
}
