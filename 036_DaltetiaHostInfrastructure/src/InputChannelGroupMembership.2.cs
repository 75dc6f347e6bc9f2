namespace Daltetia.Host.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics.Contracts;
    using System.Linq;

    using Daltetia.Data;
    using Daltetia.Diagnostics;
    using Daltetia.Host.Infrastructure.Providers;
    using Daltetia.Host.Infrastructure.Utils;
    using Daltetia.IO;

    /// <summary>
    ///     A Manager for Input Channel Group Membership.
    /// </summary>
    [Export(typeof(InputChannelGroupMembership))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class InputChannelGroupMembership : IDisposable
    {
        /// <summary>
        ///     The number of bytes in a memory aggregate.
        /// </summary>
        private const int ControllerDataBlockSize = 64;

        /// <summary>
        ///     The controller data entity to manage. 
        ///     Each membership entity manages a group number to bit index in a member arrray that represents the byte in the byte array.  
        ///     It may manage more than one group since bits are pretty cheap.
        /// </summary>
        private ControllerData _groupMembershipEntity;

        /// <summary>
        ///     The channel associated with the <see cref="_groupMembershipEntity"/>.         
        /// </summary>
        private IInputDspModel _channel;

        /// <summary>
        ///  The current value of <see cref="_groupMembershipEntity"/> in byte[] form
        /// </summary>
        private byte[] _current;

        /// <summary>
        ///     The device containing the entity and channel.
        /// </summary>
        private IDevice _device;

        /// <summary>
        ///     The readonly groups representing the content of <see cref="_groupMembershipEntity"/>.
        /// </summary>
        private IEnumerable<int> _groups = new List<int>();

        /// <summary>
        ///     Useful to create an entity information appender.
        /// </summary>
        private readonly ExportFactory<IAppendEntityInfoToExceptionDataProvider> _entityAppender;

        /// <summary>
        ///     Useful to create a device information appender.
        /// </summary>
        private readonly ExportFactory<IAppendDeviceInfoToExceptionDataProvider> _deviceFactory;

        /// <summary>
        ///     Locking object.
        /// </summary>
        private readonly object _syncLock;

        /// <summary>
        ///     The Member Postion Map.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<GroupToByteMapplet> _byteMap;

        /// <summary>
        ///     The Mask Associated with the input channel
        /// </summary>
        private byte _mask;

        /// <summary>
        ///     The handler attached to <see cref="_groupMembershipEntity"/>.
        /// </summary>
        private PropertyChangedEventHandler _entityChangedHandler;

        /// <summary>
        ///     Initializes a new instance of the <see cref="InputChannelGroupMembership"/> class.
        /// </summary>
        /// <param name="mapProvider">The map provider.</param>
        /// <param name="appenderFactory">The appender factory.</param>
        /// <param name="entityAppender">The entity appender.</param>
        [ImportingConstructor]
        public InputChannelGroupMembership(ExportFactory<GroupToBytePositionMap> mapProvider, ExportFactory<IAppendDeviceInfoToExceptionDataProvider> appenderFactory, ExportFactory<IAppendEntityInfoToExceptionDataProvider> entityAppender)
        {
            // The appender factories are used only to attach diagnostics to exceptions when the
            // device is not ready.
            _entityAppender = entityAppender;
            
            _deviceFactory = appenderFactory;

            _syncLock = new object();
            // The map export is disposed right after its mappings are copied, so _byteMap does not
            // depend on the export's lifetime.
            using (var provider = mapProvider.CreateExport())
            {
                _byteMap = provider.Value.Mappings.ToList().AsReadOnly();
            }
        }
        
        /// <summary>
        ///   Occurs when [group membership changed event].
        /// </summary>
        public event EventHandler<GroupMembershipChangedEventArgs> GroupMembershipChangedEvent;

        /// <summary>Gets the collection of group numbers the associated memory aggregate masks.</summary>
        public IEnumerable<int> Groups
        {
            get
            {
                List<int> thegroups;
                lock (_syncLock)
                {
                    thegroups = _groups.ToList();
                }
                
                return thegroups;
            }
        }

        /// <summary>Determines whether the specified group number is a member.</summary>
        /// <param name="groupNumber">The group number to check.</param>
        /// <returns><c>true</c> if the channel is contained in the group associated with the specified group number; otherwise <c>false</c>.</returns>
        public bool IsMember(int groupNumber)
        {
            // Bind must have run first; before it, _groupMembershipEntity is null and this throws
            // NullReferenceException.
            if (_groupMembershipEntity.Value == null)
            {
                return false;
            }

            // A block of any other length is treated as holding no membership, the same rule
            // ToGroups applies.
            if (_groupMembershipEntity.Value.Length != ControllerDataBlockSize)
            {
                return false;
            }

            // First() throws InvalidOperationException for a group number that has no mapping.
            var destination = _byteMap.First(i => i.GroupNo == groupNumber);
            _current = _groupMembershipEntity.Value.ToArray();
            // Each group owns one byte of the block and each channel one bit of that byte; channel
            // 3 has mask 0x08, so byte 0x0A counts as a member.
            return (_current[destination.ByteIndex] & _mask) == _mask;
        }

        /// <summary>Adds the channel to the associated group number.</summary>
        /// <param name="groupNumber">The group number to add.</param>
        public void Add(int groupNumber)
        {
            // Membership cannot be changed while the device is not ready; the exception carries
            // device, entity, channel and group details in its Data.
            if (!_device.IsReady)
            {
                var ex = new InvalidOperationException(Properties.TechnicalMessages.CannotAddChannelToOfflineGroupExMsg);
                using (var deviceAppender = _deviceFactory.CreateExport())
                {
                    using (var entityAppender = _entityAppender.CreateExport())
                    {
                        deviceAppender.Value.Append(_device, ex, "device");
                        entityAppender.Value.Append(_groupMembershipEntity, ex, "entity");
                    }
                }

                var inputChannel = _channel as IInputChannel;
                if (inputChannel != null)
                {
                    ex.Data[Properties.TechnicalMessages.ChannelKey] = inputChannel.ChannelNo;
                    ex.Data[Properties.TechnicalMessages.ChannelNameKey] = inputChannel.LogicalName;
                }

                ex.Data[Properties.TechnicalMessages.GroupKey] = groupNumber;
                throw ex;
            }

            var destination = _byteMap.First(i => i.GroupNo == groupNumber);
            // The block is copied, changed and assigned back as a new array, so the entity sees a
            // new Value and raises its change notification.
            var llist = _groupMembershipEntity.Value.ToArray();
            var theByte = llist[destination.ByteIndex];
            // OR-ing the mask sets only this channel's bit and leaves the other channels in the
            // same group untouched.
            theByte = (byte)(theByte | _mask);
            llist[destination.ByteIndex] = theByte;
            _groupMembershipEntity.Value = llist;
        }

        /// <summary>Removes the channel from the specified group.</summary>
        /// <param name="groupNumber">The group number to remove.</param>
        public void Remove(int groupNumber)
        {
            // Unlike Add, only device details are attached here, not entity details.
            if (!_device.IsReady)
            {
                var ex = new InvalidOperationException(Properties.TechnicalMessages.CannotRemoveChannelToOfflineGroupExMsg);
                using (var deviceAppender = _deviceFactory.CreateExport())
                {
                    deviceAppender.Value.Append(_device, ex, "device");
                }

                var inputChannel = _channel as IInputChannel;
                if (inputChannel != null)
                {
                    ex.Data[Properties.TechnicalMessages.ChannelKey] = inputChannel.ChannelNo;
                    ex.Data[Properties.TechnicalMessages.ChannelNameKey] = inputChannel.LogicalName;
                }

                ex.Data[Properties.TechnicalMessages.GroupKey] = groupNumber;
                throw ex;
            }

            var destination = _byteMap.First(i => i.GroupNo == groupNumber);
            var llist = _groupMembershipEntity.Value.ToArray();
            var theByte = ((int)llist[destination.ByteIndex]);
            // Clearing through int and casting back clears only this channel's bit: byte 0x0B with
            // mask 0x02 becomes 0x09.
            theByte &= ~_mask;
            llist[destination.ByteIndex] = (byte)theByte;
            _groupMembershipEntity.Value = llist;
        }

        /// <summary>Helper method to convert byte[] to list.</summary>
        /// <param name="array">The array.</param>
        /// <returns></returns>
        internal IEnumerable<int> ToGroups(byte[] array)
        {
            var llist = new List<int>();
            // Any length other than 64 bytes yields no groups rather than an exception.
            if (array.Length != ControllerDataBlockSize)
            {
                return llist;
            }

            foreach (var mapplet in _byteMap)
            {
                if ((array[mapplet.ByteIndex] & _mask) == _mask)
                {
                    llist.Add(mapplet.GroupNo);
                }
            }

            return llist;
        }

        /// <summary>Binds the specified channel.</summary>
        /// <param name="channel">The channel to bind.</param>
        /// <exception cref="ArgumentNullException"><paramref>
        ///         <name>channel</name>
        ///     </paramref>
        ///     is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Only <see cref="IInputDspModel"/> implementations can be bound.</exception>
        internal void Bind(IInputChannel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException();
            }

            IInputDspModel dsp = channel as IInputDspModel;

            if (dsp == null)
            {
                throw new ArgumentException();
            }

            // DeviceChannelNo must lie in 0..7 for the bit to fit in a byte; from 8 upwards the
            // cast drops the bit and the mask becomes 0, which makes every group test true.
            _mask = (byte)(1 << channel.DeviceChannelNo);
            _channel = dsp;
            _device = (IDevice)channel.Device;

            if (_groupMembershipEntity != null && _entityChangedHandler != null)
            {
                _groupMembershipEntity.PropertyChanged -= _entityChangedHandler;
            }

            // Single() requires exactly one ControllerData among the device's uncategorized
            // entities and throws otherwise.
            _groupMembershipEntity = _device.Layout.UncategorizedEntities.OfType<ControllerData>().Single();

            // When the device is not ready the group list stays empty until the first Value change
            // that arrives once the device is ready.
            if (_device.IsReady)
            {
                _current = _groupMembershipEntity.Value.ToArray();
                var processedGroups = ToGroups(_current);
                lock (_syncLock)
                {
                    _groups = processedGroups;
                }
            }

            // Each Bind call removes the previous handler before adding a new one, so binding the
            // same instance twice still raises every change event once.
            _entityChangedHandler = (s, e) =>
            {
                if (e.PropertyName != @"Value")
                {
                    return;
                }

                if (!_device.IsReady ||
                    _groupMembershipEntity.Value == null)
                {
                    return;
                }

                _current = _groupMembershipEntity.Value.ToArray();
                var newGroups = ToGroups(_current.ToArray()).ToList();
                List<int> oldGroups;
                // Swapping the list under the lock lets the Groups getter always copy a whole
                // list, either the old one or the new one.
                lock (_syncLock)
                {
                    oldGroups = _groups.ToList();
                    _groups = newGroups;
                }

                // Removals are raised before additions, and events are raised outside the lock so
                // handlers can read Groups without deadlock.
                foreach (var groupNo in oldGroups.Except(newGroups))
                {
                    this.GroupMembershipChangedEvent?.Invoke(this, new GroupMembershipChangedEventArgs(groupNo, false));
                }

                foreach (var groupNo in newGroups.Except(oldGroups))
                {
                    this.GroupMembershipChangedEvent?.Invoke(this, new GroupMembershipChangedEventArgs(groupNo, true));
                }
            };
            _groupMembershipEntity.PropertyChanged += _entityChangedHandler;
        }

        /// <summary>Detaches from the bound membership entity.</summary>
        public void Dispose()
        {
            if (_groupMembershipEntity != null && _entityChangedHandler != null)
            {
                _groupMembershipEntity.PropertyChanged -= _entityChangedHandler;
                _entityChangedHandler = null;
            }
        }
    }
}
