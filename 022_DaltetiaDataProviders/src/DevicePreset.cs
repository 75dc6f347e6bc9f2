/*
 * Holds one preset's slot index, its entities and the owning device object, and derives readable
 * Name and Flags text from those entities for the debugger display.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Data.Providers
{
  [DebuggerDisplay("Name: {Name,nq}  Slot: {Index}  Flags: {Flags,nq}")]
  internal sealed class DevicePreset : IDevicePreset
  {
    public int
      Index { get; internal set; }

    public IReadOnlyList<EntityBase>
      Items { get; internal set; }

    public object
      Device { get; internal set; }

    internal string
      Name
    {
      get
      {
        // Only the first ProgName counts. If there is none, the result is NamePresetObjectMissing;
        // an empty or whitespace value gives NoPresetNameProvided.
        var 
          presetName = Items.OfType<ProgName>().FirstOrDefault();
        if (presetName == null)
          return Properties.Resources.NamePresetObjectMissing;
        
        return string.IsNullOrWhiteSpace(presetName.Value) ? Properties.Resources.NoPresetNameProvided : presetName.Value;
      }
    }

    internal string
      Flags
    {
      get
      {
        var 
          flags = Items.OfType<ProgFlags>().FirstOrDefault();
        if (flags == null)
          return Properties.Resources.NamePresetObjectMissing;

        var 
          val = flags.Value;

        // Shows the first ProgFlags value in decimal, hex and binary, so 10 becomes "10 0xA  Bin:
        // 1010". When no ProgFlags exists, the same NamePresetObjectMissing text is returned.
        return string.Format("{0} 0x{1}  Bin: {2}", val, val.ToString("X"), System.Convert.ToString(val, 2));
      }
    }
  }
}
