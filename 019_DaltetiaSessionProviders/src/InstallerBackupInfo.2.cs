/*
 * Locates installer backups in a fixed folder under the user's local application data and lets the
 * user pick one through a file dialog. The importing constructor builds that folder path and keeps
 * the dialog provider used for the warning message. SelectPreviousVersion returns the chosen
 * file's full path, or an empty string.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Database;
using Daltetia.Xml;

namespace Daltetia.Session.Providers
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IInstallerBackupInfo))]
    internal sealed class InstallerBackupInfo : IInstallerBackupInfo
    {
        private readonly DialogProvider _dialogProvider;

        [ImportingConstructor]
        public InstallerBackupInfo(DialogProvider dialogProvider)
            : this(
                Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                    "System Engineer",
                    "Installers"))
        {
            _dialogProvider = dialogProvider;
        }

        internal InstallerBackupInfo(string path)
        {
            // DirectoryInfo does not create the folder; if it is missing, GetFiles in
            // ListInstallers throws DirectoryNotFoundException.
            InstallerBackupDirectory = new DirectoryInfo(path);
        }

        public DirectoryInfo InstallerBackupDirectory { get; }

        public IEnumerable<FileInfo> ListInstallers()
        {
            return InstallerBackupDirectory.GetFiles("*.msi");
        }

        public async Task<string> SelectPreviousVersion(string currentVersion)
        {
            // ShowDialog is modal and blocks the calling thread until the user closes the dialog;
            // only the later message is awaited.
            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Installer files (*.msi)|*.msi",
                Title = "Select installer file",
                InitialDirectory = InstallerBackupDirectory.FullName,
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filename = Path.GetFileName(dialog.FileName);
                // Replace removes every ".msi" in the name, not only the extension. EndsWith then
                // checks the remaining text against the current version: App-V.msi with current
                // version V gives App-V, which matches and is rejected. An empty currentVersion
                // matches every file.
                var filenameWithoutExtension = filename.Replace(".msi", string.Empty);
                if (filenameWithoutExtension.EndsWith(currentVersion))
                {
                    await _dialogProvider.ShowMessageAsync("Already installed",
                        filenameWithoutExtension + " installs the current version " + currentVersion,
                        MessageDialogStyle.Affirmative);
                    // An empty string means no installer was chosen, the same result the caller
                    // gets when the dialog is cancelled.
                    return string.Empty;
                }

                return dialog.FileName;
            }

            return string.Empty;
        }
    }
}
