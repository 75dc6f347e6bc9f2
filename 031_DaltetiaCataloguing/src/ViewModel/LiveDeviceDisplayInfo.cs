using Daltetia.IO;

namespace Daltetia.Cataloguing.ViewModel
{
    /// <summary>
    /// A live device as listed for the current session: its name and rack place, read once.
    /// </summary>
    public sealed class LiveDeviceDisplayInfo
    {
        public LiveDeviceDisplayInfo(IDevice device)
        {
            DeviceName = device?.Layout?.DeviceName?.Value;
            if (string.IsNullOrWhiteSpace(DeviceName))
                DeviceName = device?.DeviceInfo?.OemModelName;
            RackLocation = device?.Layout?.RackLocation?.Value ?? string.Empty;
            RackPosition = device?.Layout?.RackPosition?.Value ?? string.Empty;
        }

        public string DeviceName { get; }
        public string RackLocation { get; }
        public string RackPosition { get; }
    }
}
