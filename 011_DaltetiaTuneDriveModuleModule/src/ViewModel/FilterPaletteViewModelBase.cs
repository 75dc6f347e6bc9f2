/*
 * Groups a set of filter view models for a palette and tracks which filter is selected and whether
 * the palette is open. The constructor reads the input once, splits it into five lists by Group
 * and keeps the full list, in input order, as AllFilters. Both select commands set Filter before
 * calling the abstract FilterSelected hook, so a subclass sees the new value. The select-and-close
 * command then also sets IsOpen to false.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal abstract class FilterPaletteViewModelBase : BindableBase
    {
        DelegateCommand<SupportedFilterViewModel> _selectAndCloseCommand;
        DelegateCommand<SupportedFilterViewModel> _selectCommand;
        bool _isOpen;

        /// <summary>
        /// These lists are filled only in the constructor. A filter whose Group matches none of the
        /// five values appears only in AllFilters.
        /// </summary>
        List<SupportedFilterViewModel> _butterMeUpFilters;
        List<SupportedFilterViewModel> _besselFilters;
        List<SupportedFilterViewModel> _linkwitzRileyFilters;
        List<SupportedFilterViewModel> _hardmanFilters;
        List<SupportedFilterViewModel> _miscFilters;

        SupportedFilterViewModel _selectedFilter;
        ICommand _toggleIsOpenCommand;

        public IEnumerable<SupportedFilterViewModel> ButterworthFilters => _butterMeUpFilters;
        public IEnumerable<SupportedFilterViewModel> BesselFilters => _besselFilters;
        public IEnumerable<SupportedFilterViewModel> LinkwitzRileyFilters => _linkwitzRileyFilters;
        public IEnumerable<SupportedFilterViewModel> HardmanFilters => _hardmanFilters;
        public IEnumerable<SupportedFilterViewModel> MiscFilters => _miscFilters;
        
        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the current one.
        /// </summary>
        public bool IsOpen { get => _isOpen;
            set => SetProperty(ref _isOpen, value);
        }

        public ICommand SelectCommand { get => _selectCommand; }
        public ICommand ToggleIsOpenCommand => _toggleIsOpenCommand;
        public ICommand SelectAndCloseCommand => _selectAndCloseCommand;

        public SupportedFilterViewModel Filter
        {
            get => _selectedFilter;
            set => SetProperty(ref _selectedFilter, value); 
        }

        public IReadOnlyList<SupportedFilterViewModel> AllFilters { get; }

        public FilterPaletteViewModelBase(IEnumerable<SupportedFilterViewModel> filters)
        {
            _selectAndCloseCommand = new DelegateCommand<SupportedFilterViewModel>(vm =>
            {
                Filter = vm;
                FilterSelected(vm);
                IsOpen = false;
            });

            // Flips the current state, so the same command both opens and closes the palette.
            _toggleIsOpenCommand = new DelegateCommand(() => IsOpen = !IsOpen);

            _selectCommand = new DelegateCommand<SupportedFilterViewModel>(vm =>
            {
                Filter = vm;
                FilterSelected(vm);
            });

            // Copying to a list first means a lazy input sequence is enumerated once, not once per
            // group query.
            var filterList = filters.ToList();
            _butterMeUpFilters = filterList.Where(i => i.Group == SupportedFilterGroup.Butterworth).ToList();
            _besselFilters = filterList.Where(i => i.Group == SupportedFilterGroup.Bessel).ToList();
            _linkwitzRileyFilters = filterList.Where(i => i.Group == SupportedFilterGroup.LinkwitzRiley).ToList();
            _hardmanFilters = filterList
                .Where(i => i.Group == SupportedFilterGroup.Hardman)
                .ToList();
            _miscFilters = filterList.Where(i => i.Group == SupportedFilterGroup.Miscellaneous).ToList();
            AllFilters = filterList.AsReadOnly();
        }

        /// <summary>
        /// Runs after Filter has already been set to the same argument.
        /// </summary>
        protected abstract void FilterSelected(SupportedFilterViewModel filter);
    }
}
