/*
 * Read-only view of a virtual device configuration: every property is get-only, with no setters.
 */
using System;

namespace Daltetia.Session
{
    public interface IVirtualDeviceConfiguraionState
    {
        int ModelNo { get; }

        int InterfaceNo { get; }

        bool IsDanteSelected { get; }

        int AddOnDbugStartup { get; }

        DateTime LastSelectedOn { get; }
    }
}
