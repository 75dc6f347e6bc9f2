/*
 * Builds Absolute_Plant messages that ask the other end to send a method's value, and hands each
 * message to the connection's network. Both Plant overloads address the object number ORed with
 * the current device handle and use 0xFF000000 ORed with the object number as the sender. Each
 * message carries an encoded payload whose length goes in Parameter. Only the periodic overload
 * passes a period to the encoder; the other passes 0.
 */
using System;
using Daltetia.Data;
using Daltetia.GarsanixLib;
using Daltetia.StackLib;
using Payload = Daltetia.GarsanixLib.PlantAssignmentDataPayloadEncoderProvider;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Used to generate outbound messages to instruct the other end to periodic
    /// send a certain value.
    /// </summary>
    internal sealed class PlantMethodsAssignmentExecutor
    {
        /// <summary>
        /// Throws for a null connection; the network is read once here and reused for every
        /// message.
        /// </summary>
        internal PlantMethodsAssignmentExecutor(PhysicalGarsanixConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            _network = connection.Network;
            _connection = connection;
            _payloadEncoder = new Payload();
            _devHandleProvider = new DeviceHandleProvider();
        }

        public void Plant(ObjectMethodAssignment assignment)
        {
            // The handle is looked up from the current DeviceInfo on each call, so a changed
            // handle is picked up.
            var devhandle = _devHandleProvider
                .GetDeviceHandle(
                    _connection.DeviceInfo.DeviceHandle);
            // For object 0x12 the sender is 0xFF000012.
            var sender = 0xFF000000u | assignment.ObjectNumber;
            var m = new sMsg(sender, assignment.ObjectNumber | devhandle,
                (ushort)assignment.MethodNumber, 0, 0, eMethodCodes.Absolute_Plant, DataTypes.Any, 0, 0);
            m.Data = _payloadEncoder
                .Create(sender, assignment.MethodNumber, 0, 0,
                    (DataTypes)assignment.MethodDataType);
            // Parameter carries the payload byte length, narrowed to short.
            m.Parameter = (short)m.Data.Length;
            _network.ConsumeMessage(m);
        }

        public void Plant(IPeriodicAssignment assignment)
        {
            var devhandle = _devHandleProvider
                .GetDeviceHandle(
                    _connection.DeviceInfo.DeviceHandle);
            var sender = 0xFF000000u | assignment.ObjectNumber;
            // The period is narrowed to ushort, so only values from 0 to 65535 pass intact.
            var data = _payloadEncoder
                .Create(sender, assignment.MethodNumber, (ushort)assignment.Period, 0,
                    (DataTypes)assignment.MethodDataType);
            var m = new sMsg(sender, assignment.ObjectNumber | devhandle,
                (ushort)assignment.MethodNumber, 0, 0, eMethodCodes.Absolute_Plant, DataTypes.Any, 0, 0);
            m.Data = data;
            m.Parameter = (short)data.Length;
            _network.ConsumeMessage(m);
        }

        private readonly cNetwork _network;
        private readonly PhysicalGarsanixConnection _connection;
        private readonly Payload _payloadEncoder;
        private readonly DeviceHandleProvider _devHandleProvider;
    }
}
