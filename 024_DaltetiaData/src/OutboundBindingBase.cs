using System;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// The base class for all outbound parameter types
    /// </summary>
    [Serializable]
    public abstract class OutboundBindingBase
    {


        /// <summary>
        /// Each instance has its own lock for event subscription only. Parse itself does not take
        /// it.
        /// </summary>
        [IgnoreDataMember]
        protected object PadLock { get;}
        #region Constructors

        public OutboundBindingBase()
        {
            PadLock = new object();
        }
        #endregion
    }
}
