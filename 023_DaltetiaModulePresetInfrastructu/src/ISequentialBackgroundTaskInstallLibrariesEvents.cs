/*
 * Signals the progress of a background library installation: first item installed, cancellation
 * started, and completion or cancellation, both with an install report.
 */
using System;

namespace Daltetia.ModulePreset.Infrastructure
{
    public interface ISequentialBackgroundTaskInstallLibrariesEvents
    {
        event EventHandler InstalledFirstItem;
        event EventHandler<InstallLibrariesReportEventArgs> TaskCompleted;
        event EventHandler TaskCancellationCommenced;
        event EventHandler<InstallLibrariesReportEventArgs> TaskCanceled;
    }
}
