/*
 * Holds a channel's number, curve parameters and name info for binding, and derives a display name
 * from that name info.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class ChannelOutputXoverViewModel : BindableBase
    {
        private InfoBandName _channelName;

        public int ChannelNo { get; set; }

        public List<object> CurveParameters { get; set; }

        public InfoBandName ChannelNameInfo
        {
            get => _channelName;
            set
            {
                this.SetProperty(ref _channelName, value);
                // Raised on every set, even when SetProperty saw no change, so bindings to
                // ChannelName refresh.
                RaisePropertyChanged(nameof(ChannelName));
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only Value such as "  " shows as "(no name)".
        /// </summary>
        public string ChannelName => !string.IsNullOrWhiteSpace(_channelName.Value) ? _channelName.Value : ("(no name)");
    }
}
