/*
 * Maps an IOemInfo to an authorised brand object by OEM type. Default, Device and Host become
 * EvtalinAuthorisedBrandInfo, Device_Oem becomes OemAuthorisedBrandInfo, each built from Id and
 * OemName, and any other type throws NotImplementedException.
 */
using System;
using Daltetia.Branding;

namespace Daltetia.Security
{
    internal sealed class OemInfo2AuthorisedBrandInfoConverter
    {
        public AuthorisedBrandInfoBase ToBrand(IOemInfo info)
        {
            switch(info.OemType)
            {
                case OemType.Default:
                case OemType.Device:
                case OemType.Host:
                {
                    return new EvtalinAuthorisedBrandInfo(info.Id, info.OemName);
                }
                case OemType.Device_Oem:
                {
                    return new OemAuthorisedBrandInfo(info.Id, info.OemName);
                }
                default:
                {
                    throw new NotImplementedException();
                }
            }
        }
    }
}
