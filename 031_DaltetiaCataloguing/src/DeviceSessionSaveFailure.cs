using Daltetia.IO;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// One reason a device cannot be saved into a session.
    /// </summary>
    public class DeviceSessionSaveFailure
    {
        public DeviceSessionSaveFailure(IDevice device, string deviceLabel, string reason, string userMessage)
        {
            Device = device;
            DeviceLabel = deviceLabel;
            Reason = reason;
            UserMessage = userMessage;
        }

        public IDevice Device { get; }
        public string DeviceLabel { get; }
        public string Reason { get; }
        public string UserMessage { get; }
    }
}
