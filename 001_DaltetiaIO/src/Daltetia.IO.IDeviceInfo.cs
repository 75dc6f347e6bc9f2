/*
 * Read-only identity and capability details of a device: handle, name, architecture, model,
 * firmware, two interface numbers, input and output channel counts, OEM branding, and the
 * authentication and Dante flags.
 */
using Daltetia.Branding;

namespace Daltetia.IO
{
    public interface IDeviceInfo
    {
        DeviceArchitecture Architecture { get;  }
        uint DeviceHandle { get;  }
        string DeviceName { get;  }
        int FirmwareVersion { get;  }
        int InputChannelCount { get;  }
        int InterfaceNo { get;  }
        int ReportedInterfaceNo { get; }
        bool IsAuthenticated { get;  }
        bool IsDanteInstalled { get; }
        int ModelNo { get;  }
        string OemBrandId { get; }
        string OemBrandName { get; }
        string OemModelName { get; }
        int OutputChannelCount { get; }
    }   
}
