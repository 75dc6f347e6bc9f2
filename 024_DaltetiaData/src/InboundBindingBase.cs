using System;

namespace Daltetia.Data
{
    /// <summary>
    /// The base class for all inbound parameter types
    /// </summary>
    [Serializable]
    public abstract class InboundBindingBase { }
}
