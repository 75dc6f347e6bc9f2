/*
 * Tests how entities exchange values through their bindings. Outbound bindings raise
 * `SubmitMessage` when a local value changes. Inbound bindings set the entity from a device
 * payload without sending it back. The tests also cover scaling and clamping to short,
 * quantised-table lookup, reading binary strings, rejection of wrongly typed bindings, and the
 * layer override.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Daltetia.Data;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.Data: entities exchange values with a device through their inbound and outbound bindings.</summary>
    public class DataTests
    {
        /// <summary>
        /// A minimal quantised table item pairs a device value with a display double. `Index` is
        /// fixed at 0.
        /// </summary>
        sealed class QuantisedDouble : IQuantisedItem, IQuantisedDoubleValue
        {
            public QuantisedDouble(short garsanixValue, double value) { GarsanixValue = garsanixValue; Value = value; }
            public int Index => 0;
            public short GarsanixValue { get; }
            public double Value { get; }
        }

        /// <summary>
        /// Property changes and outgoing payloads go into one log, so tests can check their
        /// relative order. Only scalar outbound bindings are hooked. `sent` is the same list that
        /// the handler fills later.
        /// </summary>
        static List<string> Watch(EntityBase entity, out List<GarsanixScalarMessageEventArgs> sent)
        {
            var log = new List<string>();
            var messages = new List<GarsanixScalarMessageEventArgs>();
            entity.PropertyChanged += (s, e) => log.Add("changed " + e.PropertyName);
            if (entity.OutboundBinding is IOutboundScalarBinding outbound)
                outbound.SubmitMessage += (s, e) => { log.Add("sent " + e.Payload); messages.Add(e); };
            sent = messages;
            return log;
        }

        [Fact]
        public void Local_value_change_notifies_then_sends_to_the_entity_address_and_an_unchanged_value_does_nothing()
        {
            var wink = new Wink { ObjectNumber = 7, MethodNumber = 3, MethodDataType = 2, LayerNumber = 5, OutboundBinding = new OutboundBindingBool() };
            var log = Watch(wink, out var sent);

            wink.Value = true;
            // Setting the same value again produces no notification and no message, as the log
            // below shows.
            wink.Value = true;
            wink.Value = false;

            // For each real change, the property notification comes before the message is sent.
            Assert.Equal(new[] { "changed Value", "sent 1", "changed Value", "sent 0" }, log);
            Assert.Equal(0, wink.GarsanixScalarValue);
            // Every message carries the entity's object, method and layer numbers, and
            // `MethodDataType` travels as `TypeId`.
            Assert.All(sent, m =>
            {
                Assert.Equal(7u, m.ObjectNumber);
                Assert.Equal(3u, m.MethodNumber);
                Assert.Equal(2u, m.TypeId);
                Assert.Equal((ushort)5, m.LayerNumber);
            });
        }

        [Fact]
        public void Device_value_sets_the_entity_and_is_not_sent_back()
        {
            var inbound = new InboundBindingBool();
            var wink = new Wink { InboundBinding = inbound, OutboundBinding = new OutboundBindingBool() };
            var log = Watch(wink, out _);

            inbound.Parse(new GarsanixScalarMessageEventArgs { Payload = 1 });
            Assert.True(wink.Value);
            Assert.Equal(1, wink.GarsanixScalarValue);

            inbound.Parse(new GarsanixScalarMessageEventArgs { Payload = 0 });
            // After 0, a payload of -4 leaves `Value` false and the stored device value at 0, and
            // raises no notification.
            inbound.Parse(new GarsanixScalarMessageEventArgs { Payload = -4 });
            Assert.False(wink.Value);
            Assert.Equal(0, wink.GarsanixScalarValue);

            // The log has no `sent` entries, so values that come from the device are not echoed
            // back through the outbound binding.
            Assert.Equal(new[] { "changed Value", "changed Value" }, log);
        }

        [Fact]
        public void Binding_of_the_wrong_type_is_refused()
        {
            var wink = new Wink();

            // Bindings are type-checked on assignment: a bool entity refuses decibel and volts
            // bindings with `InvalidCastException`.
            Assert.Throws<InvalidCastException>(() => wink.InboundBinding = new InboundBindingDecibels());
            Assert.Throws<InvalidCastException>(() => wink.OutboundBinding = new OutboundBindingVolts());
        }

        [Theory]
        [InlineData("volts", 1.2345, 247)]
        [InlineData("volts", 200.0, 32767)]
        [InlineData("volts", -200.0, -32768)]
        [InlineData("degrees", 25.3, 5060)]
        [InlineData("degrees", 200.0, 32767)]
        [InlineData("degrees", -200.0, -32768)]
        public void Outbound_value_is_sent_in_two_hundredths_rounded_and_clamped_to_short(string unit, double value, short expected)
        {
            // The expected payloads follow value × 200, rounded, then clamped to the short range.
            // 1.2345 × 200 = 246.9, which rounds to 247. 25.3 × 200 = 5060. ±200 × 200 = ±40000,
            // which clamps to 32767 and -32768.
            List<GarsanixScalarMessageEventArgs> sent;
            EntityBase entity;
            if (unit == "volts")
            {
                var tone = new ApplyToneForSpeakerLocate { OutboundBinding = new OutboundBindingVolts() };
                Watch(tone, out sent);
                tone.Value = value;
                entity = tone;
            }
            else
            {
                var air = new AirTemperature { OutboundBinding = new OutboundBindingTempDegrees() };
                Watch(air, out sent);
                air.Value = value;
                entity = air;
            }

            Assert.Equal(expected, Assert.Single(sent).Payload);
            Assert.Equal(expected, entity.GarsanixScalarValue);
        }

        [Fact]
        public void Device_string_is_the_first_NumBytes_bytes_as_ascii()
        {
            var inbound = new InboundBindingBinaryString();
            var name = new TemperatureName { InboundBinding = inbound };
            var payload = Encoding.ASCII.GetBytes("ABCDxyz");

            // `NumBytes` limits the text to the first 4 bytes, while the stored binary value is
            // the whole payload array, the same instance.
            inbound.Parse(new GarsanixBinaryMessageEventArgs { Payload = payload, NumBytes = 4 });

            Assert.Equal("ABCD", name.Value);
            Assert.Same(payload, name.GarsanixBinaryValue);
        }

        [Theory]
        [InlineData(false, 300, 1.5, 300)]   // no table: payload / 200
        [InlineData(true, 200, 20.5, 200)]   // exact match
        [InlineData(true, 260, 30.5, 300)]   // nearer to the upper entry
        [InlineData(true, 250, 20.5, 200)]   // halfway: the lower entry
        [InlineData(true, 50, 10.5, 100)]    // below the table
        [InlineData(true, 400, 30.5, 300)]   // above the table
        public void Device_value_is_looked_up_in_the_quantised_table(bool withTable, short payload, double expected, short expectedGarsanix)
        {
            // `Init` loads a three-entry table at index 0. Without it, the value is the payload
            // divided by 200 and the stored device value is the payload itself. With it, the
            // nearest entry is used, a tie goes to the lower entry, a value outside the table
            // takes the end entry, and the stored device value becomes that entry's value.
            var inbound = new InboundBindingDecibels();
            if (withTable)
                inbound.Init(new IQuantisedItem[] { new QuantisedDouble(100, 10.5), new QuantisedDouble(200, 20.5), new QuantisedDouble(300, 30.5) }, 0);
            var gain = new EqLowShelfGainInput { InboundBinding = inbound };

            inbound.Parse(new GarsanixScalarMessageEventArgs { Payload = payload });

            Assert.Equal(expected, gain.Value);
            Assert.Equal(expectedGarsanix, gain.GarsanixScalarValue);
        }

        [Fact]
        public void Empty_quantised_table_throws_with_the_resource_message()
        {
            var lookup = new QuantizedDoublePayloadInvocationProvider();
            // `Init` accepts an empty table. The failure only appears at `Parse`, and its message
            // includes the payload and the object, method and layer numbers.
            lookup.Init(new IQuantisedItem[0]);

            var ex = Assert.Throws<InvalidOperationException>(() => lookup.Parse(
                new GarsanixScalarMessageEventArgs { Payload = 4321, ObjectNumber = 987, MethodNumber = 654, LayerNumber = 32 }, null));

            foreach (var part in new[] { "4321", "987", "654", "32" })
                Assert.Contains(part, ex.Message);
        }

        [Fact]
        public void Layer_override_applies_to_GetAllModule_only()
        {
            var getAll = new GetAllModule();
            var overrides = new EntityValueOverrideProvider();

            // The override rewrites `LayerNumber` on a `GetAllModule`. Any other entity type is
            // refused with `NotSupportedException`.
            overrides.SetLayer(getAll, 9);

            Assert.Equal((ushort)9, getAll.LayerNumber);
            Assert.Throws<NotSupportedException>(() => overrides.SetLayer(new Wink(), 9));
        }
    }
}
