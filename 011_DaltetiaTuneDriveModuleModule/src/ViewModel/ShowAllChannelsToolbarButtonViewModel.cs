/*
 * Toolbar button named "All" whose show command comes from its creator; the parameterless
 * constructor leaves Name and ShowCommand unset.
 */
using Prism.Commands;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public sealed class ShowAllChannelsToolbarButtonViewModel : ChannelSelectorButtonViewModelBase
    {
        public ShowAllChannelsToolbarButtonViewModel()
        {
        }

        internal ShowAllChannelsToolbarButtonViewModel(DelegateCommand showCommand)
        {
            Name = "All";
            ShowCommand = showCommand;
        }
    }
}
