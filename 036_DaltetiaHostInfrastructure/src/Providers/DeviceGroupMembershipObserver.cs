/*
 * Watches a device's controller data, a 64-byte block in which each group owns one byte and each
 * input channel owns one bit, and raises Amended events when channel bits change. The constructor
 * builds one tracked byte per group mapping. Start binds the device, builds a mask for each input
 * channel, subscribes to device and entity events and, if the device is ready, runs a first Parse.
 * Parse diffs each group byte against its stored value and reports Add, Remove or Restore per
 * channel. Unavailable and disconnect events run ImobilzeMembers and set a restoring flag, which
 * the next Ready event clears after parsing. A single lock serialises these passes, and handlers
 * run while it is held.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;
using Daltetia.Data;
using Daltetia.IO;
using Daltetia.Diagnostics;
using Daltetia.Session;
using System.Collections.ObjectModel;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(DeviceGroupMembershipObserver))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class DeviceGroupMembershipObserver : IDisposable
    {
        /// <summary>
        /// Parse and ImobilzeMembers return early on any snapshot that is not exactly this many
        /// bytes long.
        /// </summary>
        const int ControllerDataArraySize = 64;

        [Import("Hexadecimal")]
        Lazy<IByteArrayFormatter> _hexFormatter;
        /// <summary>
        /// The single ControllerData entity of the device layout, set in Start; its Value is copied
        /// with ToArray before it is read.
        /// </summary>
        ControllerData _groupMembershipEntity;
        /// <summary>
        /// One entry per group mapping. CurrentValue starts at 0, so the first Parse after Start
        /// reports every set channel bit as Add.
        /// </summary>
        IReadOnlyCollection<ByteInfo> _windows;
        /// <summary>
        /// Built in Start from the device's input channels; each mask picks one bit inside a group
        /// byte.
        /// </summary>
        ReadOnlyCollection<InputChannelBitMask> _channelMasks;

        object _syncObject = new object();
        /// <summary>
        /// Baseline for the unchanged-data check in Parse; it is replaced by each snapshot that
        /// Parse goes on to process.
        /// </summary>
        byte[] _previousControllerData = new byte[ControllerDataArraySize];

        bool _isRunning;
        bool _disposed;
        /// <summary>
        /// Set by Unavailable or Disconnected and cleared by Ready after its Parse; while set,
        /// Parse also processes unchanged data and can raise Restore.
        /// </summary>
        bool _isRestoring;

        [DebuggerDisplay("Chan: {Channel.LogicalName,nq} Mask: {Mask,nq}")]
        sealed class InputChannelBitMask
        {
            public InputChannelBitMask(IInputChannel channel)
            {
                // Bit number equals the device channel number; for example, channel 3 gives 0x08.
                Mask = (byte)(1 << channel.DeviceChannelNo);
                Channel = channel;
            }

            public IInputChannel Channel { get; }
            public byte Mask { get; }
        }

        [DebuggerDisplay("Group No: {GroupNo,nq} Index: {ByteIndex,nq}  Value:{CurrentValue,nq}")]
        sealed class ByteInfo
        {
            public ByteInfo(int groupNo, int byteIndex)
            {
                GroupNo = groupNo;
                ByteIndex = byteIndex;
            }

            public byte CurrentValue { get; set; }
            public int ByteIndex { get; }
            public int GroupNo { get; }
        }

        [ImportingConstructor]
        public DeviceGroupMembershipObserver(GroupToBytePositionMap mapProvider)
        {
            var bytes = new List<ByteInfo>();

            foreach (var map in mapProvider.Mappings)
            {
                bytes.Add(new ByteInfo(map.GroupNo, map.ByteIndex));
            }

            _windows = bytes.AsReadOnly();
        }

        public event EventHandler<GroupAmendmentEventArgs> Amended;

        public IDevice Device { get; private set; }

        /// <summary>
        /// Raises Imobolize for each channel whose bit is set both in a group's stored byte and in
        /// the current data. CurrentValue is left as it is, so the later Parse still compares
        /// against the values from before the outage.
        /// </summary>
        void ImobilzeMembers()
        {
            lock (_syncObject)
            {
                if (_groupMembershipEntity.Value == null) return;

                var controllerData = _groupMembershipEntity.Value.ToArray();

                if (controllerData.Length != ControllerDataArraySize) return;

                IDeviceOverlayable overlayable = (IDeviceOverlayable)Device;

                var windowsClone = _windows.ToList();

                foreach (var info in windowsClone)
                {
                    byte newValue = controllerData[info.ByteIndex];

                    foreach (var mask in _channelMasks)
                    {
                        var newBit = newValue & mask.Mask;
                        var currentBit = info.CurrentValue & mask.Mask;

                        var assertNew = newBit == currentBit;
                        // Example: stored 0x05, new 0x04: mask 0x04 fires, and mask 0x01 does not
                        // because its new bit is 0.
                        var assertModified = assertNew && newBit == mask.Mask;

                        if (assertModified)
                        {
                            // A throwing handler is ignored, so the remaining channels and groups
                            // are still reported.
                            try
                            {
                                Amended?.Invoke(this, new GroupAmendmentEventArgs
                                {
                                    Channel = mask.Channel,
                                    Device = Device,
                                    Group = info.GroupNo,
                                    Revison = GroupRevision.Imobolize
                                });
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws unless Start has run and Stop has not, even when it is reached from an event
        /// handler.
        /// </summary>
        void Parse()
        {
            if (!_isRunning) throw new InvalidOperationException();

            lock (_syncObject)
            {
                if (_groupMembershipEntity.Value == null) return;

                var controllerData = _groupMembershipEntity.Value.ToArray();

                if (controllerData.Length != ControllerDataArraySize) return;

                var comparison = _previousControllerData.SequenceEqual(controllerData);

                // Hex dumps of the old and new data go to the console only under a debugger or in
                // debug sessions.
                if (System.Diagnostics.Debugger.IsAttached || Session.CurrentSessionConfiguration.IsDebugMode)
                {
                    if (!comparison)
                    {
                        var rawBeforeString = _hexFormatter.Value.Parse(_previousControllerData, 8);
                        var rawChangeString = _hexFormatter.Value.Parse(controllerData, 8);

                        Console.WriteLine("Controller Data (before):\r\n" + rawBeforeString);
                        Console.WriteLine("Controller Data (change):\r\n" + rawChangeString);
                    }
                }

                // While restoring, identical data must still be walked so that members that
                // survived the outage get Restore events.
                if (comparison && !_isRestoring) return;

                _previousControllerData = controllerData;

                IDeviceOverlayable overlayable = (IDeviceOverlayable)Device;

                var windowsClone = _windows.ToList();

                foreach (var info in windowsClone)
                {
                    var groupNo = info.GroupNo;
                    byte newValue = controllerData[info.ByteIndex];
                    byte raw = info.CurrentValue;
                    // Example: raw 0x05, new 0x06, diff 0x03. Mask 0x02 is Add, mask 0x01 is
                    // Remove, and mask 0x04, unchanged and set, is Restore, but only while
                    // restoring.
                    var diff = raw ^ newValue;

                    foreach (var mask in _channelMasks)
                    {
                        bool assertDiff = (diff & mask.Mask) == mask.Mask;
                        bool assertNew = (newValue & mask.Mask) == mask.Mask;
                        bool assertModified = (raw & mask.Mask) == mask.Mask;

                        if (_isRestoring && !assertDiff && assertModified)
                        {
                            try
                            {
                                Amended?.Invoke(this, new GroupAmendmentEventArgs
                                {
                                    Channel = mask.Channel,
                                    Device = Device,
                                    Group = groupNo,
                                    Revison = GroupRevision.Restore
                                });
                            }
                            catch { }
                        }
                        else if (assertDiff && assertModified && !assertNew)
                        {
                            try
                            {
                                Amended?.Invoke(this, new GroupAmendmentEventArgs
                                {
                                    Channel = mask.Channel,
                                    Device = Device,
                                    Group = groupNo,
                                    Revison = GroupRevision.Remove
                                });
                            }
                            catch { }
                        }
                        else if (assertDiff && assertNew && !assertModified)
                        {
                            try
                            {
                                Amended?.Invoke(this, new GroupAmendmentEventArgs
                                {
                                    Channel = mask.Channel,
                                    Device = Device,
                                    Group = groupNo,
                                    Revison = GroupRevision.Add
                                });
                            }
                            catch (Exception) { }
                        }
                    }

                    // Stored only after every mask has been checked, so each channel compares
                    // against the same old byte.
                    info.CurrentValue = newValue;
                }
            }
        }

        public void Start(IDevice device)
        {
            if (_isRunning) throw new InvalidOperationException();

            Device = device ?? throw new ArgumentNullException("device");

            // Only input channels that implement IInputDspModel get a mask.
            _channelMasks = device.Layout
                .InputChannels
                .OfType<IInputDspModel>()
                .Select(i => new InputChannelBitMask((IInputChannel)i))
                .ToList()
                .AsReadOnly();

            // Single throws unless the layout holds exactly one ControllerData entity.
            _groupMembershipEntity = device.Layout
               .UncategorizedEntities
               .OfType<ControllerData>()
               .Single();

            Device.Unavailable += Device_Unavailable;
            Device.DeviceDisconnected += Device_DeviceDisconnected;
            Device.Ready += Device_Ready;
            _groupMembershipEntity.PropertyChanged += MembershipChanged;
            _isRunning = true;

            // Otherwise the first Ready event performs the initial parse.
            if (Device.IsReady) Parse();
        }

        void Device_Ready(object sender, EventArgs e)
        {
            Parse();
            // Cleared after Parse, so that this parse still runs in restoring mode.
            _isRestoring = false;
        }

        void MembershipChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes and changes while the device is not ready are ignored.
            if (e.PropertyName == "Value" && Device.IsReady)
            {
                Parse();
            }
        }

        void Device_Unavailable(object sender, EventArgs e)
        {
            Console.WriteLine("Groups Observer: Device Unavailable");

            ImobilzeMembers();
            // Set after immobilising, so the next Ready parse can report Restore for the same
            // members.
            _isRestoring = true;
        }

        void Device_DeviceDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            Console.WriteLine("Groups Observer: Device Disconnected");

            ImobilzeMembers();
            _isRestoring = true;
        }

        /// <summary>
        /// Undoes Start's subscriptions and clears _isRunning, so Start may be called again; it
        /// does nothing when not running.
        /// </summary>
        internal void Stop()
        {
            if (!_isRunning) return;

            if (Device == null) return;

            _groupMembershipEntity.PropertyChanged -= MembershipChanged;
            Device.Unavailable -= Device_Unavailable;
            Device.DeviceDisconnected -= Device_DeviceDisconnected;
            Device.Ready -= Device_Ready;
            _isRunning = false;
        }

        /// <summary>
        /// Unsubscribes from the device and entity once; later calls are ignored through _disposed.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Device != null)
                    {
                        _groupMembershipEntity.PropertyChanged -= MembershipChanged;
                        Device.Unavailable -= Device_Unavailable;
                        Device.DeviceDisconnected -= Device_DeviceDisconnected;
                        Device.Ready -= Device_Ready;
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose() => Dispose(true);
    }
}
