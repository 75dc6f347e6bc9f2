using System.Windows.Media.Imaging;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// represents an image attached to a preset
    /// </summary>
    public interface IPresetImageAttachment
    {
        /// <summary>
        /// user displayed title for action
        /// </summary>
        string Title { get; }
        /// <summary>
        /// the actualy image.
        /// </summary>
        BitmapSource Image { get; }
    }
}
