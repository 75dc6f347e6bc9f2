/*
 * Lists and picks MSI installers stored in a backup folder under the user's local application
 * data. The MEF constructor builds that path and keeps the dialog provider. The internal
 * constructor accepts any path and leaves the dialog provider unassigned. SelectPreviousVersion
 * opens a file dialog in the folder and refuses a file whose name ends with the current version.
 */
namespace Daltetia.Session.Providers;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Host.Infrastructure.Providers;
using MahApps.Metro.Controls.Dialogs;
using DialogResult = System.Windows.Forms.DialogResult;

[Export(typeof(IInstallerBackupInfo))]
[PartCreationPolicy(CreationPolicy.NonShared)]
sealed class InstallerBackupInfo : IInstallerBackupInfo
{
    private readonly DialogProvider _dialogProvider;

    [ImportingConstructor]
    public InstallerBackupInfo(DialogProvider dialogProvider) : this(
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "System Engineer", "Installers"))
    {
        this._dialogProvider = dialogProvider;
    }

    internal InstallerBackupInfo(string path)
    {
        this.InstallerBackupDirectory = new(path);
    }

    public DirectoryInfo InstallerBackupDirectory { get; }

    public IEnumerable<FileInfo> ListInstallers()
    {
        // Returns only .msi files directly in the folder, not in subfolders.
        return this.InstallerBackupDirectory.GetFiles("*.msi");
    }

    public async Task<string> SelectPreviousVersion(string currentVersion)
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Installer files (*.msi)|*.msi",
            Title = "Select installer file",
            InitialDirectory = this.InstallerBackupDirectory.FullName
        };

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            var filename = Path.GetFileName(dialog.FileName);
            // Example: choosing "setup-2.1.0.msi" with current version "2.1.0" leaves
            // "setup-2.1.0", which matches, so a message is shown and an empty string returned.
            var filenameWithoutExtension = filename.Replace(".msi", string.Empty);
            if (filenameWithoutExtension.EndsWith(currentVersion))
            {
                // if it equals to the current version, it means it's already installed, notify via dialog and return an empty string

                await this._dialogProvider.ShowMessageAsync("Already installed", filenameWithoutExtension + " installs the current version " + currentVersion, MessageDialogStyle.Affirmative);
                return string.Empty;
            }

            return dialog.FileName;
        }

        // A cancelled dialog also yields an empty string, the same result as picking the installed
        // version.
        return string.Empty;
    }
}
