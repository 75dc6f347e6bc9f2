/*
 * Converts a DevName value to a string through Parse.
 */
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IDevNameToValidStringConverter
    {
        string Parse(DevName value);
    }
}
