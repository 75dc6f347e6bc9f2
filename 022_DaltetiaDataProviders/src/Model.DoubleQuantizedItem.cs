namespace Daltetia.Data.Providers
{
    using System.Diagnostics;


    /// <summary>
    /// Represents an Item in a Double Quantized Sequence table
    /// </summary>
    [DebuggerDisplay("Quantized #{Index}   Value: {Value},  Garsanix: {GarsanixValue}")]
    internal sealed class DoubleQuantizedItem : IQuantisedItem, IQuantisedDoubleValue
    {
        #region Public Members

        /// <summary>
        /// Gets/sets the index of this item in the collection
        /// </summary>
        public int Index { get; internal set; }

        /// <summary>
        /// Represents the device representation, as stored on the client-->device 7 bit encoded link
        /// </summary>
        public short GarsanixValue { get; internal set; }

        /// <summary>
        /// Represents, depending on the quantised valure table in question, one of:
        /// 
        /// - The actual value (e.g in ms/dB/multiplicative)   
        /// - An index into another table, e.g. the Xover Slope Code table
        /// 
        /// </summary>
        public double Value { get; internal set; }

        #endregion
    }
}
