/*
 * Flyout contracts: a service that shows a flyout by name, reports whether it can show one, and
 * scales flyouts with a single ScaleTransform, plus a view interface that exposes a flyout name of
 * the same string kind the service methods take.
 */
using System.Windows.Media;

namespace Daltetia.Host.Infrastructure
{
    public interface IFlyoutService {
        void ShowFlyout(string flyoutName);
        bool CanShowFlyout(string flyoutName);
        void ScaleFlyouts(ScaleTransform scaleTransform);
    }

    public interface IFlyoutView {
        string FlyoutName { get; }
    }
}
