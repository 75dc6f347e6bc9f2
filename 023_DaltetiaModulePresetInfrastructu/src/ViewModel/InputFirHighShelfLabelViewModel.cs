namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    using Prism.Mvvm;

    /// <summary>
    /// Holds the device brand id that the input FIR high-shelf labels are chosen by.
    /// </summary>
    public sealed class InputFirHighShelfLabelViewModel : BindableBase
    {
        public InputFirHighShelfLabelViewModel(string oemId)
        {
            DeviceBrandId = oemId;
        }

        public string DeviceBrandId { get; }
    }
}
