namespace Daltetia.Data.Providers
{
    using System;
    using System.Diagnostics;


    /// <summary>
    /// Implements IDanteInputModel
    /// </summary>
    [DebuggerDisplay("Dante Direct Input Channel {ChannelNo}  (Key: {Id})")]
    internal sealed class DirectDanteInputChannelModel : IInputChannel, IDanteDirectInputModel
    {
        /// <summary>
        /// Gets/sets the logical name
        /// </summary>
        public string LogicalName { get; internal set; }

        /// <summary>
        /// Gets/sets the ID (unique key) of the entity
        /// </summary>
        public Guid Id { get; internal set; }

        /// <summary>
        /// Gets/sets the channel number
        /// </summary>
        public int ChannelNo { get; internal set; }

        /// <summary>
        /// Gets/sets the description
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets/sets the underlying device channel number
        /// </summary>
        public int DeviceChannelNo { get; internal set; }

        /// <summary>
        /// Gets/sets the device to which this channel belongs
        /// </summary>
        public object Device { get; internal set; }
    }
}
