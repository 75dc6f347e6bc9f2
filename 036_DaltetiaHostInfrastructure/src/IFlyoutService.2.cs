/*
 * Contract that shows a flyout by name, checks whether one can be shown, and applies a scale
 * transform to flyouts.
 */
namespace Daltetia.Host.Infrastructure;

using System.Windows.Media;

public interface IFlyoutService
{
    void ShowFlyout(string flyoutName);
    bool CanShowFlyout(string flyoutName);
    void ScaleFlyouts(ScaleTransform scaleTransform);
}
