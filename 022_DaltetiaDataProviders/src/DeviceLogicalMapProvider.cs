/*
 * Loads the compressed logical map for one model and interface, naming the resource from both
 * numbers, e.g. model 3 interface 2 gives a name ending logical.map.3.2.gz.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
    [Export(typeof(DeviceLogicalMapProvider))]
    internal sealed class DeviceLogicalMapProvider
    {
        public DeviceLogicalMap Fetch(int modelNumber, int interfaceNumber)
        {
            var resKey = String.Format("Daltetia.Data.Providers.Resources.device.logical.map.{0}.{1}.gz", modelNumber, interfaceNumber);

            return FetchCompressedResource.Fetch<DeviceLogicalMap>(resKey);
        }
    }
}
