/*
 * String constants naming five UI regions of the drive module view, each as a dotted lowercase
 * key.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    static class RegionNames
    {
        public const string ChannelStrip = "tune.drive.module.channel.strips";
        public const string ChannelGraphing = "tune.drive.module.graphing";
        public const string AllChannels = "tune.drive.module.all.channels";
        public const string DriveModuleToolbar = "tune.drive.module.channel.toolbar";
        public const string NothingSelected = "tune.drive.module.nowt.selected";
    }
}
