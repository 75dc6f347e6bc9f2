/*
 * Declares a one-method contract for drawing a meter frame at a given timestamp.
 */
namespace Daltetia.Controls
{
    public interface IMeterRenderTarget
    {
        void RenderMeterFrame(long timestamp);
    }
}
