/*
 * Wraps a Win32 OpenFileDialog as a WPF command. Execute configures the dialog from the public
 * properties, shows it, and passes the chosen path or paths to FileSelected or
 * MultipleFileSelected. It then reports the containing folder through DirectoryChanged when that
 * folder differs from InitialDirectory. Callers set Filter, InitialFilterIndex, InitialDirectory
 * and Multiselect before executing, and read SelectedFilterIndex afterwards. CanExecute defers to
 * an internal delegate, and RaiseCanExecuteChanged makes bound controls query it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using Microsoft.Win32;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// NonShared means each importer gets its own instance, so dialog settings and callbacks are
    /// never shared between consumers.
    /// </summary>
    [Export(typeof(BrowseForFileCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class BrowseForFileCommand : ICommand
    {
        #region Implementation
        /// <summary>
        /// The My Documents directory as provided by Windows.
        /// </summary>
        private string _myDocumentsDirectory;
        #endregion

        #region Constructors
        public BrowseForFileCommand()
        {
            // Executable by default until internal code replaces CanExecuteFunc.
            CanExecuteFunc = p => true;

            // Read once at construction; it is the start folder whenever InitialDirectory is null
            // or does not exist.
            _myDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
        #endregion

        #region Interfaces

        #region Functions
        public bool CanExecute(object parameter) => CanExecuteFunc(parameter);
        #endregion

        #region
        /// <summary>
        /// Pre-filled with an empty handler so RaiseCanExecuteChanged can invoke it without a null
        /// check.
        /// </summary>
        public event EventHandler CanExecuteChanged = new EventHandler((a, b) => { });
        #endregion

        #region Properties
        internal Func<object, bool> CanExecuteFunc;

        public string Filter { get; set; }
        public int InitialFilterIndex { get; set; }
        /// <summary>
        /// Updated only after the user confirms the dialog; cancelling keeps the previous value.
        /// </summary>
        public int SelectedFilterIndex { get; private set; }
        public string InitialDirectory { get; set; }

        public bool Multiselect { get; set; }
        #endregion

        #region Event Callbacks
        /// <summary>
        /// Each callback receives the command parameter first, then the selected path, paths or
        /// folder.
        /// </summary>
        public Action<object, string> FileSelected;
        public Action<object, string> DirectoryChanged;
        public Action<object, List<string>> MultipleFileSelected;
        #endregion

        public void Execute(object parameter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = Filter,
                FilterIndex = InitialFilterIndex,
                InitialDirectory = Directory.Exists(InitialDirectory) ?
                    InitialDirectory : _myDocumentsDirectory,
                Multiselect = Multiselect
            };

            // ShowDialog returns a nullable bool, and both null and false (cancel) end here with
            // no callbacks fired.
            if (!openFileDialog.ShowDialog().GetValueOrDefault()) return;
            SelectedFilterIndex = openFileDialog.FilterIndex;

            if (Multiselect)
            {
                List<string> filenames = new List<string>();
                foreach (var v in openFileDialog.FileNames) {
                    filenames.Add(v);
                }
                
                // With no MultipleFileSelected handler, DirectoryChanged is not raised in
                // multiselect mode either; when it is raised, the first file's folder is used.
                if (filenames.Any() && Multiselect && MultipleFileSelected != null)
                {
                    MultipleFileSelected(parameter, filenames);

                    // Fire the DirectoryChanged action
                    CheckDirectoryChanged(parameter, filenames[0]);
                }
            }
            else
            {
                FileSelected?.Invoke(parameter, openFileDialog.FileName);

                // Fire the DirectoryChanged action
                CheckDirectoryChanged(parameter, openFileDialog.FileName);
            }
        }
        #endregion

        /// <summary>
        /// Uses exact, case-sensitive string equality, so InitialDirectory "C:\Data\" against
        /// folder "C:\Data" still counts as a change.
        /// </summary>
        private void CheckDirectoryChanged(object parameter, string filePath)
        {
            if (DirectoryChanged == null) return;

            FileInfo openedFileInfo = new FileInfo(filePath);
            if (openedFileInfo.Directory.FullName != InitialDirectory)
            {
                DirectoryChanged(parameter, openedFileInfo.Directory.FullName);
            }
        }

        #region Other
        /// <summary>
        /// Call after replacing CanExecuteFunc so bound controls re-evaluate CanExecute.
        /// </summary>
        internal void RaiseCanExecuteChanged()
        {
            CanExecuteChanged(this, EventArgs.Empty);
        }
        #endregion
    }
}
