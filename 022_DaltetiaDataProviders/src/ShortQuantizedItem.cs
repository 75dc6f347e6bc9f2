using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// GarsanixValue is the stored Value unchanged; no scaling is applied.
    /// </summary>
    [DebuggerDisplay("Quantized #{Index}   Value: {Value},  Garsanix: {GarsanixValue}")]
    internal sealed class ShortQuantizedItem : IQuantisedItem, IQuantisedShortValue
    {
        public int Index { get; internal set; }
        public short Value { get; internal set; }
        public short GarsanixValue => Value;
    }
}
