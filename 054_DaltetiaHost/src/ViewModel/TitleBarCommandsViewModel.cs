using System.ComponentModel.Composition;

using Daltetia.Configuration;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.Updates;

namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// Shared MEF export that only groups the task and output flyout view models for the title bar
    /// to bind.
    /// </summary>
    [Export(typeof(TitleBarCommandsViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class TitleBarCommandsViewModel
    {
        [ImportingConstructor]
        public TitleBarCommandsViewModel(BackgroundTasksViewModel tasks, OutputFlyoutViewModel output)
        {
            Tasks = tasks;
            Output = output;
        }

        public BackgroundTasksViewModel Tasks { get; }

        public OutputFlyoutViewModel Output { get; }
    }
}
