/*
 * Applies an update to TargetDevice, reports progress through a double callback and returns a
 * bool.
 */
using System;

namespace Daltetia.IO
{
    public interface IDeviceBulkUpdateAdapter 
    {
        IDevice TargetDevice { get; }
        bool Update(Action<double> progressCallback);
    }
}
