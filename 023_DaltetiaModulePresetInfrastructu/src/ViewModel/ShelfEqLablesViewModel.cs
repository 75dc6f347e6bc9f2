/*
 * Holds a device brand identifier passed in as oemId and exposes it read-only. It never changes,
 * so no change notification is raised.
 */
namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    using Prism.Mvvm;

    public sealed class ShelfEqLablesViewModel : BindableBase
    {
        private readonly string _deviceBrandId;

        public ShelfEqLablesViewModel(string oemId)
        {
            this._deviceBrandId = oemId;
        }

        public string DeviceBrandId
        {
            get { return _deviceBrandId; }
        }
    }
}
