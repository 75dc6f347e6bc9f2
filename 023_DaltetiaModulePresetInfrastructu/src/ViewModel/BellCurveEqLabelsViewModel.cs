namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    using Prism.Mvvm;

    /// <summary>
    /// Holds the device brand id that bell-equaliser labels are chosen by.
    /// </summary>
    public sealed class BellCurveEqLabelsViewModel : BindableBase
    {
        public BellCurveEqLabelsViewModel(string oemId)
        {
            DeviceBrandId = oemId;
        }

        public string DeviceBrandId { get; }
    }
}
