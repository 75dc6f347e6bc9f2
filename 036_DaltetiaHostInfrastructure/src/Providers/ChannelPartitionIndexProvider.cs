using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers.Groups;

using static Daltetia.Host.Infrastructure.Properties.TechnicalMessages;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Allows a API layout to be mapped to an internal server layout.
    /// </summary>
    [Export(typeof(ChannelPartitionIndexProvider)), PartCreationPolicy(CreationPolicy.NonShared), DebuggerDisplay("{Name,nq} {_channelToPartitionIndex.Count} member(s)")]
    internal sealed class ChannelPartitionIndexProvider
    {
        #region Properties

        /// <summary>
        /// Reference for object.
        /// </summary>
        public string Name { get; set; }
        #endregion

        #region Fields

        /// <summary>
        /// Unique identifier.
        /// </summary>
        private static int _key;

        /// <summary>
        /// Partition indexer for this instance.
        /// </summary>
        private readonly ExportFactory<GroupPartitionProvider> _partitionerFactory;

        /// <summary>
        /// Key reference of running DAQ and corresponding internal layout.
        /// </summary>
        private readonly ConcurrentDictionary<IInputChannel, LayerGroupPartition> _channelToPartitionIndex = new ConcurrentDictionary<IInputChannel, LayerGroupPartition>();
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="partitioner">
        /// Partitioning implementation.
        /// </param>
        [ImportingConstructor]
        public ChannelPartitionIndexProvider(ExportFactory<GroupPartitionProvider> partitioner)
        {
            _partitionerFactory = partitioner;
            // The static counter is shared by all instances and is not incremented atomically, so
            // names are distinct only when instances are created one at a time.
            Name = string.Format(String8, _key++);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Maps a layout to internal reference.
        /// </summary>
        /// <param name="channel">
        /// Logical channel.
        /// </param>
        /// <param name="layer">
        /// Model layout.
        /// </param>
        /// <returns>
        /// Our system layout equivalent.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Attempted to enter same channel multiple times.
        /// </exception>
        public LayerGroupPartition Add(IInputChannel channel, ILayerModelLayout layer)
        {
            // The check and the later TryAdd are separate steps, so two concurrent adds of one
            // channel can both pass here; the second TryAdd then returns false and its partition
            // is returned without being stored.
            if (_channelToPartitionIndex.ContainsKey(channel))
            {
                InvalidOperationException alreadyRunningEx = new InvalidOperationException(ChannelPartitionAlreadyAMemberExMsg);
                // The names and layout numbers go into Data so the logged exception shows which
                // index and layer were repeated.
                alreadyRunningEx.Data.Add(NameKey, Name);
                alreadyRunningEx.Data.Add(ChannelKey, layer.ChannelNumber);
                alreadyRunningEx.Data.Add(LayerNumberKey, layer.LayerNumber);
                alreadyRunningEx.Data.Add(ModelNumberKey, layer.ModelNumber);
                alreadyRunningEx.Data.Add(ModelIterfaceKey, layer.InterfaceNumber);

                throw alreadyRunningEx;
            }

            // A fresh GroupPartitionProvider export is made for each add and disposed once parsing
            // ends, so no parser state carries over between channels.
            using (ExportLifetimeContext<GroupPartitionProvider> container = _partitionerFactory.CreateExport())
            {
                LayerGroupPartition translated = container.Value.Parse(layer, channel);
                _ = _channelToPartitionIndex.TryAdd(channel, translated);
                return translated;
            }
        }

        /// <summary>
        /// Retrieves from index our internal layout that was added earlier using the specified layout and channel.
        /// </summary>
        /// <param name="channel">
        /// Driver handle.
        /// </param>
        /// <returns>
        /// Server layout.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Attempted to fetch a driver handle that doesn't exist.
        /// </exception>
        public LayerGroupPartition Fetch(IInputChannel channel)
        {
            // An unknown channel throws rather than returning null, so callers need not check the
            // result.
            if (!_channelToPartitionIndex.TryGetValue(channel, out LayerGroupPartition partition))
            {
                var missingEx = new InvalidOperationException(PartitionExpectedExMsg);
                missingEx.Data.Add(NameKey, Name);
                missingEx.Data.Add(ChannelKey, channel.LogicalName);
                throw missingEx;
            }
            return partition;
        }

        /// <summary>
        /// Removes from index our internal layout that was added earlier using the specified layout.
        /// </summary>
        /// <param name="channel">
        /// Driver instance.
        /// </param>
        /// <returns>
        /// Removed server layout.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Attempted to fetch a non-existant server layout.
        /// </exception>
        public LayerGroupPartition Remove(IInputChannel channel)
        {
            // TryRemove both checks and removes in one step, so a channel can be removed only
            // once; a second call throws.
            if (!_channelToPartitionIndex.TryRemove(channel, out LayerGroupPartition removed))
            {
                var missingEx = new InvalidOperationException(PartitionMissingExMsg);
                missingEx.Data.Add(NameKey, Name);
                missingEx.Data.Add(ChannelKey, channel.LogicalName);
                throw missingEx;
            }
            return removed;
        }
        #endregion
    }
}
