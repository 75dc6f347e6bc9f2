/*
 * Updates a target device in bulk, reporting progress by callback and returning a success flag.
 */
using System;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IDeviceBulkUpdateAdapter
    {
        IDevice TargetDevice { get; }
        bool Update(Action<double> progressCallback);
    }
}
