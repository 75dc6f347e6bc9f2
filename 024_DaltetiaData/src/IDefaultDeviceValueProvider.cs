/*
 * Declares two generic lookups an implementation supplies, selected only by type parameter.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
    public interface IDefaultDeviceValueProvider
    {
        IEnumerable<T> GetGarsanixTypeCollection<T>();
        T GetFirst<T>();
    }
}
