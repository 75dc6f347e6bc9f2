/*
 * Turns a preset library installation outcome into the notification object shown to the user.
 * Create switches on the outcome. A successful install gets a title chosen by the kind of library
 * provider and a readable duration. The three access-related outcomes share one security
 * notification that carries a reason text, and unknown outcomes fall back to the generic failure
 * notification. The two ToUserFriendlyMesssage overloads build the duration and reason strings.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.Host.ViewModel;
using Daltetia.ModuleConfig;
using System;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Providers {

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class InstallExternalPresetLibrariesNotificationViewModelFactory {
        public object Create(IPresetLibraryInstallationOutcome report) {

            switch (report.Outcome) {
                case InstallLibraryResult.Installed:
                    // Duration is CompletedOn minus StartedOn, formatted by the TimeSpan overload.
                    return new PresetLibraryInstalledNotification {
                        Title = TitleFrom(report.RootFolder),
                        SourceFileInfo = report.Source,
                        RootFolder = report.RootFolder,
                        InstalledOn = report.CompletedOn,
                        Duration = ToUserFriendlyMesssage(report.CompletedOn.Subtract(report.StartedOn))
                    };
                // The Failed, NotSupported, FileNotFound and Canceled notifications record
                // StartedOn as ActionedOn, not CompletedOn.
                case InstallLibraryResult.Failed:
                    return new PresetLibraryInstallationFailedNotification {
                        SourceFileInfo = report.Source,
                        ActionedOn = report.StartedOn
                    };
                case InstallLibraryResult.NotSupported:
                    return new PresetLibraryInstallationFileNotSupportedNotification {
                        SourceFileInfo = report.Source,
                        ActionedOn = report.StartedOn
                    };
                case InstallLibraryResult.FileNotFound:
                    return new PresetLibraryInstallationFileMissingNotification {
                        SourceFileInfo = report.Source,
                        ActionedOn = report.StartedOn
                    };
                // Denied, InUseByAnotherProcess and UnauthorizedFileAccess share one notification
                // type and differ only in Reason.
                case InstallLibraryResult.Denied:
                case InstallLibraryResult.InUseByAnotherProcess:
                case InstallLibraryResult.UnauthorizedFileAccess:
                    return new PresetLibraryInstallationSecurityIssueNotification {
                        SourceFileInfo = report.Source,
                        ActionedOn = report.StartedOn,
                        Reason = ToUserFriendlyMesssage(report.Outcome)
                    };
                case InstallLibraryResult.Canceled:
                    return new PresetLibraryInstallationCanceledNotification {
                        SourceFileInfo = report.Source,
                        ActionedOn = report.StartedOn
                    };
                default:
                    return new PresetLibraryInstallationFailedNotification {
                        SourceFileInfo = report.Source,
                        ActionedOn = report.StartedOn
                    };
            }
        }
        /// <summary>
        /// Lists only the nonzero days, hours, minutes and seconds, pluralized, and drops
        /// milliseconds. For example, 1 hour 0 minutes 5 seconds gives "1 hour, 5 seconds", and
        /// exactly 2 minutes gives "2 minutes, ", which the trim below turns into "2 minutes".
        /// </summary>
        private string ToUserFriendlyMesssage(TimeSpan span) {
            string str = string.Format("{0}{1}{2}{3}",
                span.Duration().Days > 0 ? string.Format("{0:0} day{1}, ", span.Days, span.Days == 1 ? String.Empty : "s") : string.Empty,
                span.Duration().Hours > 0 ? string.Format("{0:0} hour{1}, ", span.Hours, span.Hours == 1 ? String.Empty : "s") : string.Empty,
                span.Duration().Minutes > 0 ? string.Format("{0:0} minute{1}, ", span.Minutes, span.Minutes == 1 ? String.Empty : "s") : string.Empty,
                span.Duration().Seconds > 0 ? string.Format("{0:0} second{1}", span.Seconds, span.Seconds == 1 ? String.Empty : "s") : string.Empty);

            // A trailing separator is left whenever seconds is zero but a larger unit is not.
            if (str.EndsWith(", ")) str = str.Substring(0, str.Length - 2);

            // Spans under one second leave every part empty, which gives "< 1 second".
            if (string.IsNullOrEmpty(str)) str = "< 1 second";

            return str;
        }

        /// <summary>
        /// The master drive check comes first, so a provider that implements both interfaces gets
        /// the OEM title.
        /// </summary>
        string TitleFrom(Daltetia.ModuleConfig.RootFolder folder) {
            if(folder.Provider is IMasterDriveModulePresetLibraryProvider) {
                return "OEM Preset Library Installed";
            } else if (folder.Provider is IUserDriveModulePresetLibraryProvider) {
                return "User Preset Library Installed";
            } else
            return "Preset Library Installed";
        }
        string ToUserFriendlyMesssage(InstallLibraryResult value) {
            switch (value) {
                case InstallLibraryResult.Installed:
                    return Properties.Resources.PresetLibraryInstallationOutcome_success;
                case InstallLibraryResult.Failed:
                    return "File could not be installed.  Contact technical support for further help";
                case InstallLibraryResult.NotSupported:
                    return "File format not supported";
                case InstallLibraryResult.FileNotFound:
                    return "File not found";
                case InstallLibraryResult.Canceled:
                    return "Operation canceled";
                case InstallLibraryResult.Denied:
                    return "You dont have sufficient rights to install it";
                case InstallLibraryResult.InUseByAnotherProcess:
                    return "File is in use by another process";
                case InstallLibraryResult.UnauthorizedFileAccess:
                    return "File is read-only or your file security system is denying access to it.";
                default:
                    // Values without a listed message fall back to the enum member's name.
                    return value.ToString();
            }
        }
    }
}
