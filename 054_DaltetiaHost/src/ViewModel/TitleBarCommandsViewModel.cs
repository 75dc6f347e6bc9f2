using System.ComponentModel.Composition;
using System.Windows.Input;

using Daltetia.Configuration;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.Updates;

namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// Shared MEF export that groups the task and output flyout view models, and the application's
    /// show-flyout command (a flyout name as its parameter), for the title bar to bind.
    /// </summary>
    [Export(typeof(TitleBarCommandsViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class TitleBarCommandsViewModel
    {
        [ImportingConstructor]
        public TitleBarCommandsViewModel(BackgroundTasksViewModel tasks, OutputFlyoutViewModel output, IApplicationCommands applicationCommands)
        {
            Tasks = tasks;
            Output = output;
            ShowFlyoutCommand = applicationCommands.ShowFlyoutCommand;
        }

        public BackgroundTasksViewModel Tasks { get; }

        public OutputFlyoutViewModel Output { get; }

        public ICommand ShowFlyoutCommand { get; }
    }
}
