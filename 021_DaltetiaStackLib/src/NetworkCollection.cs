/*
 * Gives a list of cNetwork items its own type name and adds nothing to List.
 */
using System.Collections.Generic;

namespace Daltetia.StackLib
{
    public sealed class NetworkCollection : List<cNetwork>
    {
    }
}
