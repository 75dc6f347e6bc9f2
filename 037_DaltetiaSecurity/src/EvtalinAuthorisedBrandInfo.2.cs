using System.Diagnostics;

namespace Daltetia.Security
{
    [DebuggerDisplay("Evtalin Brand: {Name,nq} {Id}")]
    public sealed class EvtalinAuthorisedBrandInfo :  AuthorisedBrandInfoBase
    {
        /// <summary>
        /// Internal, so only this assembly creates Evtalin brand entries.
        /// </summary>
        internal EvtalinAuthorisedBrandInfo(string id, string name) 
            :base(id, name)
        { }
    }
}
