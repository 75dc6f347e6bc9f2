/*
 * Contract exposing the Prism composite command used to show a flyout.
 */
namespace Daltetia.Host.Infrastructure;

using Prism.Commands;

public interface IApplicationCommands
{
    CompositeCommand ShowFlyoutCommand { get; }
}
