namespace Daltetia.Data.Providers
{
    using System;
    using System.Diagnostics;


    /// <summary>
    /// Represents a supported interface/model
    /// </summary>
    [DebuggerDisplay("{ModelNumber,nq}/{InterfaceNumber,nq} {Remarks,nq}")]
    internal sealed class InterfaceInfo : IInterfaceInfo, ICloneable
    {
        /// <summary>
        /// Gets/sets the interface number
        /// </summary>
        public int InterfaceNumber { get; internal set; }

        /// <summary>
        /// Gets/sets the interface's model number
        /// </summary>
        public int ModelNumber { get; internal set; }

        /// <summary>
        /// Gets/sets the interface's remarks
        /// </summary>
        public string Remarks { get; internal set; }

        /// <summary>
        /// Default ctor
        /// </summary>
        internal InterfaceInfo()
        {
        }

        /// <summary>
        /// Implements ICloneable
        /// </summary>
        public object Clone()
        {
            // Copies field by field. Remarks is an immutable string, so sharing the reference
            // leaves the clone independent of the source. Both numbers are value types and are
            // copied outright.
            return new InterfaceInfo()
            {
                InterfaceNumber = this.InterfaceNumber,
                ModelNumber = this.ModelNumber,
                Remarks = this.Remarks
            };
        }
    }
}
