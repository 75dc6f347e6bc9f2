using Almevio.NET;
using System.Collections.Generic;

namespace Almevio
{
    /// <summary>
    /// Two connection details are equal when their GarsanixHandle values match; address, name and
    /// every other field are ignored.
    /// </summary>
    internal class DeviceConnectionDetailsComparer : IEqualityComparer<IDeviceConnectionDetails>
    {
        /// <summary>
        /// Neither argument may be null, because both are dereferenced.
        /// </summary>
        public bool Equals(IDeviceConnectionDetails x, IDeviceConnectionDetails y)
        {
            return x.GarsanixHandle == y.GarsanixHandle;
        }

        public int GetHashCode(IDeviceConnectionDetails obj)
        {
            return obj.GarsanixHandle.GetHashCode();
        }
    }
}
