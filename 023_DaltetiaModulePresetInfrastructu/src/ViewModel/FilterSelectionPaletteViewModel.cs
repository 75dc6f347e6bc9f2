using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// The filter shapes a pass can take, grouped by family, and the one chosen.
    /// </summary>
    public sealed class FilterSelectionPaletteViewModel : BindableBase
    {
        private SupportedFilterViewModel _filter;

        public ReadOnlyCollection<SupportedFilterViewModel> ButterworthFilters { get; set; }
        public ReadOnlyCollection<SupportedFilterViewModel> BesselFilters { get; set; }
        public ReadOnlyCollection<SupportedFilterViewModel> LinkwitzRileyFilters { get; set; }
        public ReadOnlyCollection<SupportedFilterViewModel> HardmanFilters { get; set; }
        public ReadOnlyCollection<SupportedFilterViewModel> MiscFilters { get; set; }
        public ReadOnlyCollection<SupportedFilterViewModel> AllFilters { get; set; }

        /// <summary>
        /// The chosen shape; owners follow its PropertyChanged to apply it.
        /// </summary>
        public SupportedFilterViewModel Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }
    }
}
