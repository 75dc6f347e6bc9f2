using Daltetia.Branding;
using System;

namespace Daltetia.Security
{
    /// <summary>
    /// Maps an OEM entry to its brand type. Default becomes an Evtalin brand, External an OEM brand.
    /// </summary>
    internal sealed class OemInfo2AuthorisedBrandInfoConverter
    {
        public AuthorisedBrandInfoBase ToBrand(IOemInfo info)
        {
            switch (info.OemType)
            {
                case OemType.Default:
                    return new EvtalinAuthorisedBrandInfo(info.Id, info.OemName);
                case OemType.External:
                    return new OemAuthorisedBrandInfo(info.Id, info.OemName);
                default:
                    // CurrentBrandPrincipal's Initialise and ChangeTo let this exception
                    // propagate.
                    throw new NotImplementedException();
            }
        }
    }
}
