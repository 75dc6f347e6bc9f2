/*
 * Result for one resource item. IsBridged and SourceEnums come from
 * LoadImpedanceTypeValuesProvider, and _dbugInfo holds text for the debugger display.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
  [DebuggerDisplay("{_dbugInfo}")]
  internal sealed class LoadImpedanceTypeEnumsResult : 
    ILoadImpedanceTypeEnumerations
  {
    public int
     IsBridged { get; internal set; }

    public IEnumerable<ILoadImpedanceTypeEnumItem>
      SourceEnums { get; internal set; }

    internal string
      _dbugInfo;
  }
}
