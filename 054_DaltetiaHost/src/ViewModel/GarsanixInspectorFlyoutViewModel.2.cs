/*
 * A debug-only flyout that writes the application log to a file and shows that file in Explorer.
 * Export picks a file under a "System Engineer" folder in the user's Personal folder. SaveAndOpen
 * makes the path absolute, has the logging provider write to it, and starts Explorer with the file
 * selected. Failures while creating the folder or writing the file are swallowed, so the command
 * never throws to the UI. The context event is only subscribed under a debugger or in debug mode.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;

using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.Session;

namespace Daltetia.Host.ViewModel
{
    [Export(typeof(GarsanixInspectorFlyoutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class GarsanixInspectorFlyoutViewModel : BindableBase
    {
        [Import] private ILoggingProvider _logging;
        private readonly IEventAggregator _eva;

        private bool _isOpen;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value has not
        /// changed.
        /// </summary>
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        public ObservableCollection<object> Items { get; }

        private readonly DelegateCommand _exportCommand;
        public System.Windows.Input.ICommand ExportCommand => _exportCommand;

        private readonly string _logPath;

        [ImportingConstructor]
        public GarsanixInspectorFlyoutViewModel(IEventAggregator eventAggregator)
        {
            _eva = eventAggregator;
            _exportCommand = new DelegateCommand(Export);

            Items = new ObservableCollection<object>();
            // The folder path is worked out once here; Export creates the folder when it is
            // missing.
            _logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "System Engineer");
            if (System.Diagnostics.Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                _eva.GetEvent<SetGarsanixInpectorContextEvent>().Subscribe(SetContext);
            }
        }

        private void SetContext(object context)
        {
            // When Application.Current is null, nothing is invoked.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (context is IDevice device)
                {
                }
            });
        }

        private void SaveAndOpen(string filePath)
        {
            try
            {
                // Ensure we pass an absolute path to explorer.exe.
                // Otherwise the working directory may hijack it, showing the wrong file (or none).
                filePath = Path.GetFullPath(filePath);
                _logging.ExportToFile(filePath);
                System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{filePath}\"");
            }
            catch (Exception)
            {
                // Failed to write out; don't error or crash
                // This is literally only a debug purpose feature
            }
        }

        private void Export()
        {
            if (!Directory.Exists(_logPath))
            {
                try { Directory.CreateDirectory(_logPath); }
                catch (Exception)
                {
                    // Failed to create directory; don't error or crash
                    // This is literally only a debug purpose feature
                    return;
                }
            }

            var file = Path.Combine(_logPath, "system engineer log.linlog");
            // With ReplaceFile set, the fixed name is overwritten; otherwise an existing file
            // pushes the name on to the first free numbered variant.
            if (ReplaceFile)
            {
                SaveAndOpen(file);
            }
            else if (!File.Exists(file))
            {
                SaveAndOpen(file);
            }
            else
            {
                // Counting starts at 1. If the base name and "(1)" already exist, the loop tries
                // "(2)", finds it free and uses it.
                var i = 1;
                do
                {
                    file = Path.Combine(
                        _logPath, $"{"system engineer log"} ({i++}).{"linlog"}");
                }
                while (File.Exists(file));

                SaveAndOpen(file);
            }
        }
        public bool ReplaceFile { get; set; }
    }
}
