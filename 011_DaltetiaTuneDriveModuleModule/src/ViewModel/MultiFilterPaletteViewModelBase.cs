/*
 * Base for a pop-up palette that lists filter shapes grouped by family and tracks one chosen
 * filter. Init(allFilters) must run first: it splits the list into per-group lists and AllFilters,
 * then raises change notifications so bindings reload. Both select commands store the chosen
 * filter and then call the subclass hook FilterSelected; the close variant also sets IsOpen to
 * false. Init(shapeId) only sets Filter by shape id and does not call the hook.
 */
using Prism.Commands;
using Prism.Mvvm;

using Daltetia.Data;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal abstract class MultiFilterPaletteViewModelBase
        : BindableBase
    {
        #region Commands

        private DelegateCommand<SupportedFilterViewModel> _selectAndCloseCommand;
        private DelegateCommand<SupportedFilterViewModel> _selectCommand;

        #endregion

        #region Props

        private bool _isOpen;
        private List<SupportedFilterViewModel> _butterMeUpFilters;
        private List<SupportedFilterViewModel> _besselFilters;
        private List<SupportedFilterViewModel> _linkwitzRileyFilters;
        private List<SupportedFilterViewModel> _hardmanFilters;
        private List<SupportedFilterViewModel> _miscFilters;
        private SupportedFilterViewModel _selectedFilter;

        private ICommand _toggleIsOpenCommand;

        #endregion

        /// <summary>
        /// Called by both select commands after Filter has been set; neither Init(shapeId) nor the
        /// Filter setter calls it.
        /// </summary>
        protected abstract void FilterSelected(SupportedFilterViewModel filter);

        #region Ctor

        public MultiFilterPaletteViewModelBase()
        {
            // IsOpen is reset only after the hook returns, so if FilterSelected throws, the
            // palette stays open with Filter already changed.
            _selectAndCloseCommand = new DelegateCommand<SupportedFilterViewModel>(vm =>
            {
                Filter = vm;
                FilterSelected(vm);
                IsOpen = false;
            });
            _toggleIsOpenCommand = new DelegateCommand(() => IsOpen = !IsOpen);
            _selectCommand = new DelegateCommand<SupportedFilterViewModel>(vm =>
            {
                Filter = vm;
                FilterSelected(vm);
            });
        }

        #endregion

        #region Binding Props

        /// <summary>
        /// These group lists are null until Init(allFilters) has run.
        /// </summary>
        public IEnumerable<SupportedFilterViewModel> ButterworthFilters => _butterMeUpFilters;
        public IEnumerable<SupportedFilterViewModel> BesselFilters => _besselFilters;
        public IEnumerable<SupportedFilterViewModel> LinkwitzRileyFilters => _linkwitzRileyFilters;
        public IEnumerable<SupportedFilterViewModel> HardmanFilters => _hardmanFilters;
        public IEnumerable<SupportedFilterViewModel> MiscFilters => _miscFilters;

        public bool IsOpen
        {
            get => _isOpen;
            set => SetProperty(ref _isOpen, value);
        }

        public ICommand SelectCommand => _selectCommand;
        public ICommand ToggleIsOpenCommand => _toggleIsOpenCommand;
        public ICommand SelectAndCloseCommand => _selectAndCloseCommand;
        public SupportedFilterViewModel Filter
        {
            get => _selectedFilter;
            set => SetProperty(ref _selectedFilter, value);
        }
        #endregion

        /// <summary>
        /// A read-only snapshot of every filter passed to Init, including those whose group matches
        /// none of the five lists.
        /// </summary>
        public IReadOnlyList<SupportedFilterViewModel> AllFilters { get; private set; }

        public virtual void Init(IEnumerable<SupportedFilterViewModel> allFilters)
        {
            // allFilters is enumerated six times here, so a lazy sequence is re-evaluated on each
            // pass. For example, with three Butterworth entries and one entry in an unlisted
            // group, ButterworthFilters has 3 items and AllFilters has 4.
            _butterMeUpFilters = allFilters.Where(i => i.Group == SupportedFilterGroup.Butterworth).ToList();
            _besselFilters = allFilters.Where(i => i.Group == SupportedFilterGroup.Bessel).ToList();
            _linkwitzRileyFilters = allFilters.Where(i => i.Group == SupportedFilterGroup.LinkwitzRiley).ToList();
            _hardmanFilters = allFilters.Where(i => i.Group == SupportedFilterGroup.Hardman).ToList();
            _miscFilters = allFilters.Where(i => i.Group == SupportedFilterGroup.Miscellaneous).ToList();
            AllFilters = allFilters.ToList().AsReadOnly();

            RaisePropertyChanged(nameof(ButterworthFilters));
            RaisePropertyChanged(nameof(BesselFilters));
            RaisePropertyChanged(nameof(LinkwitzRileyFilters));
            RaisePropertyChanged(nameof(HardmanFilters));
            RaisePropertyChanged(nameof(MiscFilters));
            RaisePropertyChanged(nameof(AllFilters));
            // Filter is notified as well, although Init does not change it.
            RaisePropertyChanged(nameof(Filter));
        }

        public void Init(int shapeId)
        {
            // Needs Init(allFilters) first, since AllFilters is null before it runs. The first
            // match wins when shape ids repeat, and an unknown id sets Filter to null.
            var filter = AllFilters.FirstOrDefault(i => i.ShapeId == shapeId);
            Filter = filter;
        }
    }
}
