/*
 * Brand entry for OEM brands; its internal constructor lets only this assembly create one.
 */
using System.Diagnostics;

namespace Daltetia.Security
{
    [DebuggerDisplay("OEM Brand: {Name,nq} {Id}")]
    public sealed class OemAuthorisedBrandInfo : AuthorisedBrandInfoBase
    {
        internal OemAuthorisedBrandInfo (string id, string name) 
            :base(id, name)
        { }
    }
}
