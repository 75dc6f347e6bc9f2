using Prism.Mvvm;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    /// <summary>
    /// A list row that can be selected: networks and devices in the explorer. IsSelectedToggleBehaviour
    /// flips IsSelected on a click, and the explorer's commands act on the selected rows.
    /// </summary>
    internal abstract class ToggleSelectedViewModel : BindableBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
