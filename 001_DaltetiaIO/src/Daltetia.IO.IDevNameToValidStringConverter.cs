/*
 * Converts a DevName value into a string through a single Parse method.
 */
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IDevNameToValidStringConverter
    {
        string Parse(DevName value);
    }
}
