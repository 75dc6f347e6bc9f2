using System;
using System.Windows.Media.Imaging;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// represents a provisional image attachment to a preset
    /// </summary>
    public interface IProvisionalPresetImageAttachment
    {
        /// <summary>
        /// user displayed title for attachment
        /// </summary>
        String Title { get; set; }
        /// <summary>
        /// the image backing this attachment
        /// </summary>
        BitmapSource Image { get; set; }
    }
}
