/*
 * Writes the logging provider's log to a file under a "System Engineer" folder in the user's
 * Personal folder, then opens Explorer with that file selected. Export makes sure the folder
 * exists, then picks the file name: the fixed base name when ReplaceFile is set or no file of that
 * name exists, otherwise the first free numbered variant. SaveAndOpen turns the name into a full
 * path, asks the provider to write the file, and starts Explorer. Failures at each of these steps
 * are swallowed, so a failed export shows nothing to the user. A context event is subscribed only
 * when a debugger is attached, and its handler runs on the UI dispatcher.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Daltetia.Host.ViewModel
{
    [Export(typeof(GarsanixInspectorFlyoutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class GarsanixInspectorFlyoutViewModel : BindableBase
    {
        /// <summary>
        /// MEF sets this after the constructor runs, so it must not be used there; only SaveAndOpen
        /// reads it.
        /// </summary>
        [Import]
        private ILoggingProvider _logging;
        private readonly IEventAggregator _eva;
        private bool _isOpen;
        private readonly DelegateCommand _exportCommand;
        private readonly string _logPath;

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        public ObservableCollection<object> Items { get; }

        public System.Windows.Input.ICommand ExportCommand => _exportCommand;

        [ImportingConstructor]
        public GarsanixInspectorFlyoutViewModel(IEventAggregator eventAggregator)
        {
            _eva = eventAggregator;
            _exportCommand = new DelegateCommand(Export);
            Items = new ObservableCollection<object>();
            // Worked out once at construction, so a later change to the Personal folder location
            // is not seen.
            _logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "System Engineer");

            // The check runs once at construction, so SetContext is never subscribed if the
            // debugger attaches later.
            if (Debugger.IsAttached)
            {
                _eva.GetEvent<SetGarsanixInpectorContextEvent>().Subscribe(SetContext);
            }
        }

        private void SetContext(object context)
        {
            // When Application.Current is null nothing runs; otherwise Invoke blocks the publisher
            // until the delegate completes on the UI thread.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                var dev = context as IDevice;
                if (dev != null)
                {

                }
            });

        }

        private void SaveAndOpen(string filePath)
        {
            try
            {
                // Makes the path absolute so the same string given to the provider is also the one
                // Explorer is asked to select.
                filePath = Path.GetFullPath(filePath);
                //call the backend to save the log.
                _logging.ExportToFile(filePath);
                // The path is quoted because the folder and file names contain spaces; /select
                // opens the folder with the file highlighted.
                Process.Start("explorer.exe", @"/select," + "\"" + filePath + "\"");
            }
            catch (Exception)
            {
            }
        }

        private void Export()
        {
            try
            {
                if (!Directory.Exists(_logPath))
                    Directory.CreateDirectory(_logPath);
            }
            catch (Exception)
            {
                // If the folder cannot be created, no file is written and Explorer is not started.
                return;
            }

            var fName = Path.Combine(_logPath, string.Format("{0}.{1}", "system engineer log", "linlog"));

            // With ReplaceFile set, the base name is passed on even when that file already exists.
            if (ReplaceFile)
            {
                SaveAndOpen(fName);
            }
            else
            {
                if (!File.Exists(fName))
                {
                    SaveAndOpen(fName);
                }
                else
                {
                    //change the name of the file.
                    var i = 1;
                    // For example, if the base name and "(1)" both exist, the loop tries "(1)",
                    // then "(2)", and stops at "(2)" once it is free.
                    do
                    {
                        fName = Path.Combine(_logPath, string.Format("{0} ({1}).{2}", "system engineer log", i++, "linlog"));
                    } while (File.Exists(fName));
                    SaveAndOpen(fName);
                }
            }
        }

        public bool ReplaceFile { get; set; }
    }




}
