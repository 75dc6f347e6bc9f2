/*
 * One key and enumeration value pair. Two results are equal when both Value and Key match, and the
 * hash combines the same two fields.
 */
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
  [DebuggerDisplay("{DebuggerInfo}")]
  internal sealed class LoadImpedanceTypeItemResult : ILoadImpedanceTypeEnumItem
  {
    public int
      Value { get; internal set; }

    public string
      Key { get; internal set; }

    public override bool 
      Equals(object obj)
    {
      if (obj == null)
        return false;

      var 
        typedObj = obj as LoadImpedanceTypeItemResult;
      if (typedObj != null)
        return Value == typedObj.Value && Key == typedObj.Key;

      return false;
    }

    internal string 
      DebuggerInfo
    {
      get { return string.Format("Key: {0}, Enum value: {1} [{2}]", Key, Value, typeof(ILoadImpedanceTypeEnumItem).Name); }
    }

    public override int 
      GetHashCode()
    {
      var 
        hash = 17;
      // The hash starts at 17 and multiplies by 23 at each step: Value 5 gives 17*23+5 = 396, then
      // 396*23 plus the Key's hash.
      hash = hash * 23 + Value.GetHashCode();
      hash = hash * 23 + Key.GetHashCode();
      return hash;
    }
  }
}
