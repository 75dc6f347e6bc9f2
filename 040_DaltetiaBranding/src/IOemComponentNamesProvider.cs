/*
 * Returns a sequence of OEM records, each carrying indexed component names.
 */
using System.Collections.Generic;

namespace Daltetia.Branding
{
    public interface IOemComponentNamesProvider
    {
        IEnumerable<IOemComponentName> Fetch();
    }
}
