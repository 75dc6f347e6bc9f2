using System;

namespace Daltetia.Cataloguing.ViewModel
{
    /// <summary>
    /// Summary of the live (unsaved) session: how many devices are connected, when that was read
    /// and a screenshot of the rack view.
    /// </summary>
    public sealed class CurrentSessionModel
    {
        public int DeviceCount { get; set; }
        public DateTime LastUpdated { get; set; }
        public byte[] ScreenshotData { get; set; }
    }
}
