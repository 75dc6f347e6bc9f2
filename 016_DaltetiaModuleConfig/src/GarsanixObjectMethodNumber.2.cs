/*
 * Pairs an object number and a method number with an untyped, nullable value; DevicePresetData
 * lists a preset's items this way.
 */
#nullable enable

using System.Diagnostics;

namespace Daltetia.ModuleConfig
{
    [DebuggerDisplay("(obj, meth) ({ObjectNumber}, {MethodNumber})   Value: {Value}")]
    public sealed class GarsanixObjectMethodNumber
    {
        public uint MethodNumber { get; set; }
        public uint ObjectNumber { get; set; }
        public object? Value { get; set; }
    }
}
