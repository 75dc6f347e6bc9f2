/*
 * Contract for a view exposing its flyout name as a string.
 */
namespace Daltetia.Host.Infrastructure;

public interface IFlyoutView
{
    string FlyoutName { get; }
}
