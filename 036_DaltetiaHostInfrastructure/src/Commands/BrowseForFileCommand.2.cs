/*
 * Shows an open-file dialog when executed and reports the choice through the delegate fields, not
 * a return value. Execute builds the dialog from Filter, InitialFilterIndex, InitialDirectory and
 * Multiselect. When the dialog is confirmed it stores the chosen filter index, passes the path or
 * paths to FileSelected or MultipleFileSelected, and then checks the first path's folder against
 * InitialDirectory for DirectoryChanged. CanExecute defers to CanExecuteFunc, which allows every
 * parameter until code in the same assembly replaces it and calls RaiseCanExecuteChanged.
 */
using Daltetia.Host.Infrastructure.Events;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Commands
{
    [Export(typeof(BrowseForFileCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class BrowseForFileCommand : ICommand
    {
        internal Func<object, bool> CanExecuteFunc;

        public BrowseForFileCommand()
        {
            this.CanExecuteFunc = (p) => true;
            // Fallback folder for the dialog whenever InitialDirectory is null, empty or does not
            // exist, since Directory.Exists returns false for all of these.
            this._myDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
        /// <summary>
        /// Starts with an empty handler so RaiseCanExecuteChanged can invoke the event without a
        /// null check.
        /// </summary>
        public event EventHandler CanExecuteChanged = (e, b) => { };
        public bool CanExecute(object parameter)
        {
            return this.CanExecuteFunc.Invoke(parameter);
        }
        public Action<object, string> FileSelected;
        public Action<object, string> DirectoryChanged;
        public Action<object, List<string>> MultipleFileSelected;

        private string _myDocumentsDirectory;
        public string Filter { get; set; }
        public int InitialFilterIndex { get; set; }
        public int SelectedFilterIndex { get; private set; }
        public string InitialDirectory { get; set; }
        public bool Multiselect { get; set; }
        public void Execute(object parameter)
        {
            var dlg = new OpenFileDialog
            {
                Filter = this.Filter,
                FilterIndex = this.InitialFilterIndex,
                InitialDirectory = Directory.Exists(this.InitialDirectory) ? this.InitialDirectory : this._myDocumentsDirectory,
                Multiselect = this.Multiselect
            };
            var result = dlg.ShowDialog();
            // A null result or false is treated as a cancel: nothing is reported and
            // SelectedFilterIndex keeps its previous value.
            if (!result.GetValueOrDefault())
            {
                return;
            }
            this.SelectedFilterIndex = dlg.FilterIndex;
            if (this.Multiselect)
            {
                var files = new List<string>();
                foreach (var file in dlg.FileNames) { files.Add(file); }
                // If MultipleFileSelected has no handler, nothing is reported, and
                // DirectoryChanged is not raised either in multiselect mode.
                if (files.Any() && this.Multiselect && this.MultipleFileSelected != null)
                {
                    this.MultipleFileSelected(parameter, files);
                    this.CheckDirectoryChanged(parameter, files[0]);
                }
            }
            else
            {
                this.FileSelected?.Invoke(parameter, dlg.FileName);
                this.CheckDirectoryChanged(parameter, dlg.FileName);
            }
        }

        private void CheckDirectoryChanged(object parameter, string filePath)
        {
            if (this.DirectoryChanged == null) return;
            var fileInfo = new FileInfo(filePath);
            // Exact string comparison, so a differing letter case or a trailing separator in
            // InitialDirectory also counts as a change.
            if (fileInfo.Directory.FullName != this.InitialDirectory)
            {
                this.DirectoryChanged.Invoke(parameter, fileInfo.Directory.FullName);
            }
        }
        internal void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged(this, EventArgs.Empty);
        }
    }
}
