/*
 * Mirrors a sync source's progress into a bindable Progress value, moving each update onto the UI
 * thread.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Prism.Mvvm;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class SynchronzingModuleViewModel : BindableBase
    {
        private int _progress;

        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public DriveModule Subject { get; internal set; }

        public SynchronzingModuleViewModel(IDeviceSynchronizable sync)
        {
            sync.ProgressChanged += (s, e) =>
            { 
                // Invoke blocks the event's thread until the UI thread applies the value; with no
                // current Application the update is skipped.
                System.Windows.Application.Current?.Dispatcher.Invoke(() => 
                {
                    Progress = e.Percentage;
                });
            };
        }
    } 
}
