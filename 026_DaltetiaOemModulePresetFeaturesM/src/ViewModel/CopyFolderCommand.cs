/*
 * Puts a reference to a preset folder on the clipboard, and allows this only while that folder's
 * library connection reports ready. Setting TargetFolder moves the Ready/NotReady subscriptions to
 * the folder's root provider and raises CanExecuteChanged. Later readiness changes on that
 * connection raise CanExecuteChanged again through LibraryReadyChanged. Execute builds a
 * slash-joined path below the root with GetPath and wraps it with the library file path in a
 * FolderCopySource. It serializes that with BinaryFormatter onto the clipboard, and publishes any
 * failure as an InsertExceptionEvent. Dispose detaches the handlers from the connection held at
 * that moment.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Input;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Clipboard = System.Windows.Clipboard;
using Folder = Daltetia.ModuleConfig.Folder;
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// A Shared MEF part gives every importer the same instance, so TargetFolder and its connection
    /// subscription are state shared by all users of this command.
    /// </summary>
    [Export(typeof(CopyFolderCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CopyFolderCommand : ICommand, IDisposable
    {       
        private readonly IEventAggregator _eventAggregator;

        private Folder _targetFolder;
        /// <summary>
        /// This is the connection whose Ready and NotReady events are currently hooked. It is null
        /// whenever no folder is set.
        /// </summary>
        IDriveModulePresetLibraryConnection _presetLibConnection;
        private bool _isDisposed;

        [ImportingConstructor]
        public CopyFolderCommand(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
          
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The parameter is ignored. The command is disabled until a folder is set and its library
        /// connection reports IsReady.
        /// </summary>
        public bool CanExecute(object parameter) => (_presetLibConnection != null) && (_presetLibConnection.IsReady);


        public Folder TargetFolder
        {
            get { return _targetFolder; }
            set
            {
                _targetFolder = value;

                // Unhook the previous connection only when the new folder belongs to a different
                // library or no folder is set. This keeps exactly one pair of handlers per connection.
                if (_presetLibConnection != null && _presetLibConnection != _targetFolder?.Root.Provider)
                {
                    _presetLibConnection.Ready -= LibraryReadyChanged;
                    _presetLibConnection.NotReady -= LibraryReadyChanged;
                    _presetLibConnection = null;
                }

                // After the block above, the field is either null or already equal to the new
                // provider, so handlers are added only when it was cleared. Example: switching
                // from folder A to folder B in the same library skips both blocks and leaves the
                // single existing pair in place.
                if (_targetFolder != null && _presetLibConnection != _targetFolder.Root.Provider)
                {
                    _presetLibConnection = _targetFolder.Root.Provider;
                    _presetLibConnection.Ready += LibraryReadyChanged;
                    _presetLibConnection.NotReady += LibraryReadyChanged;
                }

                // This is raised on every assignment, even when the connection is unchanged,
                // because the target itself changed.
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LibraryReadyChanged(object sender, EventArgs e)
        {
            // Ready and NotReady both land here. CanExecute reads IsReady live, so listeners only
            // need to be told to query it again.
            SafeGuiInvoker.TryInvoke(() => MulticastEventer.CallAllAndCatch(CanExecuteChanged, this));
        }

        public void Execute(object parameter)
        {
            if (TargetFolder == null)
                return;


            try
            {
                // Gives an empty string for the root folder itself, so copying the root sends an
                // empty Path.
                var path = GetPath(TargetFolder);

                FolderCopySource copySource = new FolderCopySource{Path = path, Location = TargetFolder.Root.Provider.FilePath, IncludeRoot = true};
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(memoryStream, copySource);
                    // The clipboard receives a raw byte array under the custom format name
                    // "BinaryData". A paste handler must deserialize it back to FolderCopySource.
                    Clipboard.SetData("BinaryData", memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Failures are logged through the event aggregator and not rethrown, so a
                // clipboard error never escapes Execute.
                _eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo{Exception = ex, Details = "OEM CopyFolderCommand copying folder '" + TargetFolder?.Name + "' to the clipboard", Title = ex.Message});
            }
        }

        /// <summary>
        /// Builds the path by recursing to the root and appending names on the way back. Example:
        /// for Root &gt; A &gt; B, GetPath(Root) is "", A becomes "A", and B becomes "A/B".
        /// </summary>
        private string GetPath(Folder folder)
        {
            if ((folder.Parent == null) || (folder == folder.Root))
                return string.Empty;

            string p = GetPath(folder.Parent);

            // The blank check stops a leading slash on first-level folders, which would otherwise
            // produce "/A".
            return string.IsNullOrWhiteSpace(p) ? folder.Name : p + "/" + folder.Name;
        }

        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_presetLibConnection != null)
                    {
                        _presetLibConnection.Ready -= LibraryReadyChanged;
                        _presetLibConnection.NotReady -= LibraryReadyChanged;
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {

            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
