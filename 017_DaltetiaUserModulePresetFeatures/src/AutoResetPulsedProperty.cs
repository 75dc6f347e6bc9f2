using Prism.Mvvm;

namespace Daltetia.UserModulePreset.Features.Module
{
    /// <summary>
    /// A flag that Trigger raises and resets at once, so each call gives one pulse (a change to true
    /// and back to false) that bindings and PropertyChanged handlers can react to.
    /// </summary>
    internal sealed class AutoResetPulsedProperty : BindableBase
    {
        private bool _isPulsed;

        public bool IsPulsed
        {
            get => _isPulsed;
            private set => SetProperty(ref _isPulsed, value);
        }

        public void Trigger()
        {
            IsPulsed = true;
            IsPulsed = false;
        }
    }
}
