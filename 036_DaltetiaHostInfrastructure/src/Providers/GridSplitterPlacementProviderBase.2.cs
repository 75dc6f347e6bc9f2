/*
 * Base view model for a grid splitter with three placements. Each command sets Placement, and each
 * visibility flag is true exactly when its command would move away from the current placement:
 * Maximize is hidden at BottomToTop, Minimize at TopToBottom, and Restore at None. Derived classes
 * assign Provider.
 */
using System.Windows.Input;
using Daltetia.Core.Behaviors;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Providers
{
    public abstract class GridSplitterPlacementProviderBase : BindableBase
    {
        private GridSplitterPlacement _placement;

        protected GridSplitterPlacementProviderBase()
        {
            MaximizeCommand = new DelegateCommand(() => Placement = GridSplitterPlacement.BottomToTop);
            MinimizeCommand = new DelegateCommand(() => Placement = GridSplitterPlacement.TopToBottom);
            RestoreCommand = new DelegateCommand(() => Placement = GridSplitterPlacement.None);
        }

        public GridSplitterPlacement Placement
        {
            get => _placement;
            set
            {
                // SetProperty returns true only on a real change. Without these extra
                // notifications, bindings to the computed visibility flags would not refresh.
                if (SetProperty(ref _placement, value))
                {
                    RaisePropertyChanged(nameof(IsRestoreVisible));
                    RaisePropertyChanged(nameof(IsMaximizeVisible));
                    RaisePropertyChanged(nameof(IsMinimizeVisible));
                }
            }
        }

        /// <summary>
        /// Assigned only by derived classes; this class never reads it.
        /// </summary>
        public IUserSessionStateProvider Provider { get; protected set; }

        public bool IsRestoreVisible => _placement == GridSplitterPlacement.TopToBottom || _placement == GridSplitterPlacement.BottomToTop;
        public bool IsMaximizeVisible => _placement == GridSplitterPlacement.None || _placement == GridSplitterPlacement.TopToBottom;
        public bool IsMinimizeVisible => _placement == GridSplitterPlacement.None || _placement == GridSplitterPlacement.BottomToTop;

        public ICommand MaximizeCommand { get; }
        public ICommand MinimizeCommand { get; }
        public ICommand RestoreCommand { get; }

    }
}
