using System.Windows.Media;

namespace Daltetia.Device.Logs
{
    /// <summary>
    /// The brushes a log is drawn with.
    /// </summary>
    public interface ILogColors
    {
        Brush LineColor { get; }

        Brush FillColor { get; }
    }
}
