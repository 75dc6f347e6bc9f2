// Stand-in for NetSparkleUpdater 2.x (not served by NuGet here): the event arguments and handler types of the updater.
using System;
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.Events
{
    public delegate void DownloadEvent(AppCastItem item, string path);

    public delegate void DownloadErrorEvent(AppCastItem item, string path, Exception exception);

    public delegate void UserRespondedToUpdateEventHandler(object sender, UpdateResponseEventArgs e);

    /// <summary>The user's answer to an offered update.</summary>
    public class UpdateResponseEventArgs : EventArgs
    {
        public UpdateResponseEventArgs(UpdateAvailableResult result, AppCastItem updateItem)
        {
            Result = result;
            UpdateItem = updateItem;
        }

        public UpdateAvailableResult Result { get; }

        public AppCastItem UpdateItem { get; }
    }
}
