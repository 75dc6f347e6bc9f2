using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// Command used to open up <see cref="FolderBrowserDialog"/> window and handle user selections.
    /// </summary>
    [Export(typeof(BrowseForFolderCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class BrowseForFolderCommand : ICommand
    {
        /// <summary>
        /// Used to decide if <see cref="BrowseForFolderCommand"/> is able to be executed or not.
        /// Default value is to always return true.
        /// </summary>
        public Func<object, bool> CanExecuteFunc;

        /// <summary>
        /// Delegate that operates on a <see cref="string"/>, meant to receive the folder path that was selected
        /// in a <see cref="FolderBrowserDialog"/>
        /// </summary>
        public Action<string> FolderSelected;

        /// <summary>
        /// Delegate that operates on a <see cref="string"/>, meant to receive the folder path came
        /// in a <see cref="FolderBrowserDialog"/>, which was cancelled out
        /// it will return selected path before cancel button is pressed.
        /// </summary>
        public Action<string> Cancelled;

        /// <summary>
        /// Delegates to CanExecuteFunc, which the constructor sets to always return true.
        /// </summary>
        public bool CanExecute(object parameter) => CanExecuteFunc.Invoke(parameter);

        /// <summary>
        /// Initial <see cref="FolderBrowserDialog"/> directory.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// Executes the command. This opens up a <see cref="FolderBrowserDialog"/> window, tracking the user selected
        /// folder, then passing the selected folder to the all delegates that have been added to
        /// <see cref="FolderSelected"/> event or to <see cref="Cancelled"/> event (if dialog was canceled).
        /// </summary>
        /// <param name="parameter">
        /// Command input for <see cref="FolderBrowserDialog.SelectedPath"/>. This value may be null.
        /// </param>
        public void Execute(object parameter)
        {
            FolderBrowserDialog folderBrowserDialog;
            // There are three cases: a non-blank string path, a blank string, and any non-string
            // parameter, including null.
            if (parameter is string path)
            {
                // A blank string falls back to InitialDirectory the same way a non-string
                // parameter does. Only this branch shows the New Folder button.
                if (string.IsNullOrWhiteSpace(path))
                {
                    folderBrowserDialog =
                        new FolderBrowserDialog
                        {
                            RootFolder = Environment.SpecialFolder.Desktop,
                            SelectedPath =
                                Directory.Exists(InitialDirectory)
                                    ? InitialDirectory
                                    : Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            ShowNewFolderButton = true
                        };
                }
                else
                {
                    // A path that does not exist is replaced by the Personal folder, not by
                    // InitialDirectory.
                    if (!Directory.Exists(path))
                        path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    folderBrowserDialog = new FolderBrowserDialog
                    {
                        RootFolder = Environment.SpecialFolder.Desktop,
                        SelectedPath = path
                    };
                }
            }
            else
            {
                // A non-string or null parameter starts at InitialDirectory when that exists, and
                // otherwise at the Personal folder.
                folderBrowserDialog =
                    new FolderBrowserDialog
                    {
                        RootFolder = Environment.SpecialFolder.Desktop,
                        SelectedPath =
                            Directory.Exists(InitialDirectory)
                                ? InitialDirectory
                                : Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                    };
            }


            // Blocks until the user closes the dialog.
            DialogResult result = folderBrowserDialog.ShowDialog();

            // An empty selection counts as a cancel even after OK. Cancelled receives whatever
            // SelectedPath holds when the dialog closes.
            if (result == DialogResult.Cancel || string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
            {
                Cancelled?.Invoke(folderBrowserDialog.SelectedPath);
            }
            else FolderSelected?.Invoke(folderBrowserDialog.SelectedPath);
        }

        /// <summary>
        /// The empty delegate lets RaiseCanExecuteChanged invoke the event without a null check.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate
        {
        };

        /// <summary>
        /// Constructor. Sets the default <see cref="CanExecuteFunc"/> to always return true.
        /// </summary>
        public BrowseForFolderCommand()
        {
            CanExecuteFunc = delegate { return true; };
        }

        /// <summary>
        /// Call this after changing CanExecuteFunc so bound controls query CanExecute again.
        /// </summary>
        internal void RaiseCanExecuteChanged() => CanExecuteChanged(this, EventArgs.Empty);
    }
}
