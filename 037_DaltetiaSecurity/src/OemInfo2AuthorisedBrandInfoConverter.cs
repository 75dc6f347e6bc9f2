using Daltetia.Branding;
using System;

namespace Daltetia.Security
{
    /// <summary>
    /// Maps an OEM entry to its brand type. Invalid and DefaultOem become Evtalin brands.
    /// </summary>
    internal sealed class OemInfo2AuthorisedBrandInfoConverter
    {
        public AuthorisedBrandInfoBase ToBrand(IOemInfo info)
        {
            switch (info.OemType)
            {
                case OemType.Invalid:
                case OemType.DefaultOem:
                case OemType.EvtalinOem:
                    return new EvtalinAuthorisedBrandInfo(info.Id, info.OemName);
                case OemType.Oem:
                    return new OemAuthorisedBrandInfo(info.Id, info.OemName);
                default:
                    // CurrentBrandPrincipal's Initialise and ChangeTo let this exception
                    // propagate.
                    throw new NotImplementedException();
            }
        }
    }
}
