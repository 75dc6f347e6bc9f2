/*
 * Backs the output flyout: a newest-first list of diagnostic entries and exception notices, with
 * commands to export the log, open its folder and clear the list. The constructor subscribes three
 * event handlers on the UI thread. It also picks the log file manager once: the zipped manager
 * when no debugger is attached, the debug manager otherwise. With a debugger attached, every
 * exception event is added as its own entry. Without one, each kind of notice appears at most once
 * and is moved back to the top when it repeats. Any exception notice also opens the flyout.
 * Dispose removes the two exception handlers.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Providers;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using Daltetia.Host.Properties;



namespace Daltetia.Host.ViewModel
{
    [Export(typeof(OutputFlyoutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class OutputFlyoutViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// MEF sets this after construction; only GotoLogFolder reads it, for the log path.
        /// </summary>
        [Import]
        private ILoggingProvider _logging;
        private readonly IEventAggregator _eva;
        private bool _isOpen;
        private bool disposedValue;
        /// <summary>
        /// True only while an export is running, from the start of the command until its finally
        /// block.
        /// </summary>
        private bool _isSaveLogFile;
        private readonly ILogFileManager _fileMgr;
        private readonly DelegateCommand _exportCommand;
        private readonly DelegateCommand _gotoLogFolderCommand;
        private readonly DelegateCommand _clearWindowCommand;

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        public bool IsSaveLogFile
        {
            get { return _isSaveLogFile; }
            set { SetProperty(ref _isSaveLogFile, value); }
        }

        public ObservableCollection<object> Items { get; }

        /// <summary>
        /// Read at each export and passed to the file manager's Open.
        /// </summary>
        public bool ReplaceFile { get; set; }

        public System.Windows.Input.ICommand ExportCommand => _exportCommand;

        public System.Windows.Input.ICommand GotoLogFolderCommand => _gotoLogFolderCommand;

        public System.Windows.Input.ICommand ClearWindowCommand => _clearWindowCommand;

        /// <summary>
        /// Each factory's CreateExport makes a new instance; only one of the two is used, depending
        /// on whether a debugger is attached.
        /// </summary>
        [ImportingConstructor]
        internal OutputFlyoutViewModel(IEventAggregator eventAggregator, ExportFactory<ZippedLogFileManager> zippy, ExportFactory<DebugLogFileManager> dodar)
        {
            _eva = eventAggregator;
            // The async delegate is fire-and-forget, so the catch keeps a failed export from
            // escaping, and finally clears the busy flag whether Open succeeds or throws.
            _exportCommand = new DelegateCommand(async () =>
            {
                IsSaveLogFile = true;
                try
                {
                    var isSaved = await _fileMgr.Open(ReplaceFile);
                }
                catch (Exception)
                {
                    //cant save the log, just ignore it and return gracefully
                }
                finally
                {
                    IsSaveLogFile = false;
                }
            });

            _gotoLogFolderCommand = new DelegateCommand(GotoLogFolder);
            _clearWindowCommand = new DelegateCommand(ClearWindow);
            Items = new ObservableCollection<object>();

            //attach to the log stream.
            _eva.GetEvent<DiagnosticEvent>().Subscribe(w => Items.Insert(0, w),
                                                      ThreadOption.UIThread);

            _eva.GetEvent<InsertExceptionEvent>().Subscribe(NotifyException,
                                                        ThreadOption.UIThread);

            _eva.GetEvent<InsertUserFriendlyExceptionEvent>().Subscribe(NotifyFriendlyMessage,
                                                        ThreadOption.UIThread);
            // Decided once here; attaching or detaching a debugger later does not change the
            // manager.
            _fileMgr = Debugger.IsAttached == false ? _fileMgr = zippy.CreateExport().Value : _fileMgr = dodar.CreateExport().Value;
        }


        private void NotifyFriendlyMessage(LogUserFriendlyExceptionInfo w)
        {
            try
            {
                // With a debugger attached, every event becomes a separate entry that shows the
                // raw event object.
                if (Debugger.IsAttached == true)
                {
                    //for the purpose of maintenance, n debug mode we want to see all the messages.
                    Items.Insert(0, w);
                    IsOpen = true;
                }
                else
                {
                    // Without a debugger, only one friendly notice is kept. A repeat moves it to
                    // the top, for example Move(3, 0) when it sits at index 3, but keeps the first
                    // message instead of the new one.
                    var item = Items.OfType<UserFriendlyNotificationExceptionOccuredViewModel>().FirstOrDefault();
                    if (item == null)
                    {
                        Items.Insert(0, new UserFriendlyNotificationExceptionOccuredViewModel() { UserMessage = w.UserFriendlyMessage });
                    }
                    else
                    {
                        var ind = Items.IndexOf(item);
                        if (ind != 0)
                        {
                            Items.Move(ind, 0);
                        }
                    }
                    // The flyout is opened on every notice, even when the existing one is already
                    // at the top.
                    IsOpen = true;
                }
            }
            catch (Exception)
            {
                //cant write to log, just ignore it and return gracefully
            }
        }

        private void NotifyException(LogExceptionInfo w)
        {
            try
            {
                if (Debugger.IsAttached == true)
                {
                    //for the purpose of maintenance, n debug mode we want to see all the messages.
                    Items.Insert(0, w);
                    IsOpen = true;
                }
                else
                {
                    // Same single-notice rule as the friendly path; this notice is built without
                    // any detail from the event.
                    var item = Items.OfType<UserNotificationExceptionOccuredViewModel>().FirstOrDefault();
                    if (item == null)
                    {
                        Items.Insert(0, new UserNotificationExceptionOccuredViewModel());
                    }
                    else
                    {
                        var ind = Items.IndexOf(item);
                        if (ind != 0)
                        {
                            Items.Move(ind, 0);
                        }
                    }
                    IsOpen = true;
                }
            }
            catch (Exception)
            {
                //cant write to log, just ignore it and return gracefully
            }
        }

        private void GotoLogFolder()
        {
            try
            {
                // Explorer starts only when the log path names an existing file; otherwise a
                // notice with a fixed text is added to the list.
                if(File.Exists(_logging.LogPath))
                {
                    Process.Start("explorer.exe", @"/select," + "\"" + _logging.LogPath + "\"");
                }
                else
                {
                    Items.Insert(0, new UserFriendlyNotificationExceptionOccuredViewModel() { UserMessage = "Operation not allowed"  });
                }               
            }
            catch(Exception)
            {

            }
        }

        private void ClearWindow()
        {
            // Clear is skipped on an empty list, so no reset notification is raised for it.
            if (Items.Any() != false)
            {
                Items.Clear();
            }
        }
        
        #region IDisposable
        
        /// <summary>
        /// disposedValue makes a second Dispose call do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _eva.GetEvent<InsertExceptionEvent>().Unsubscribe(NotifyException);
                    _eva.GetEvent<InsertUserFriendlyExceptionEvent>().Unsubscribe(NotifyFriendlyMessage);
                }

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
