using System.Collections.Generic;

namespace Daltetia.IO
{
    /// <summary>
    /// Source of the local network adapters; LocalNetworkInfo.Default reads the machine's own.
    /// </summary>
    public interface ILocalNetworkInfo
    {
        IReadOnlyList<LocalNetworkAdapter> GetAdapters();
    }
}
