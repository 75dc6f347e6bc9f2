/*
 * Holds a grid splitter's placement and exposes Maximize, Minimize and Restore commands, which set
 * it to Maximized, Minimized or Between. Setting Placement to a new value raises change
 * notifications for the three visibility flags, which are computed from the placement, so bound
 * buttons update together. Derived classes set Provider; this class only stores it.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Core.Behaviors;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Providers
{
    public abstract class GridSplitterPlacementProviderBase : BindableBase
    {
        protected GridSplitterPlacementProviderBase()
        {
            // The commands have no CanExecute, so they are always enabled. Visibility alone hides
            // the button that would have no effect.
            MaximizeCommand = new DelegateCommand(() => Placement = GridSplitterPlacement.Maximized);
            MinimizeCommand = new DelegateCommand(() => Placement = GridSplitterPlacement.Minimized);
            RestoreCommand = new DelegateCommand(() => Placement = GridSplitterPlacement.Between);
        }

        private GridSplitterPlacement _placement;

        public GridSplitterPlacement Placement
        {
            get => _placement;
            set
            {
                // SetProperty returns false when the value is unchanged, and then no visibility
                // notifications are raised.
                if (SetProperty(ref _placement, value))
                {
                    RaisePropertyChanged(nameof(IsRestoreVisible));
                    RaisePropertyChanged(nameof(IsMaximizeVisible));
                    RaisePropertyChanged(nameof(IsMinimizeVisible));
                }
            }
        }

        public IUserSessionStateProvider Provider { get; protected set; }

        /// <summary>
        /// Each button is hidden in the state it would produce: Restore in Between, Maximize in
        /// Maximized and Minimize in Minimized.
        /// </summary>
        public Boolean IsRestoreVisible => _placement == GridSplitterPlacement.Minimized ||
                                           _placement == GridSplitterPlacement.Maximized;

        public Boolean IsMaximizeVisible => _placement == GridSplitterPlacement.Between ||
                                            _placement == GridSplitterPlacement.Minimized;

        public Boolean IsMinimizeVisible => _placement == GridSplitterPlacement.Between ||
                                            _placement == GridSplitterPlacement.Maximized;

        public ICommand MaximizeCommand { get; }

        public ICommand MinimizeCommand { get; }

        public ICommand RestoreCommand { get; }
    }
}
