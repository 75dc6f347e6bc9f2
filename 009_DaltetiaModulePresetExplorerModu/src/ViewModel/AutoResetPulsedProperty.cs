using Prism.Mvvm;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    /// <summary>
    /// A one-shot signal for the view: Trigger sets Value to true and straight back to false, so
    /// each call raises two PropertyChanged notifications that a trigger in the view can react to.
    /// </summary>
    internal sealed class AutoResetPulsedProperty : BindableBase
    {
        private bool _value;

        public bool Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        public void Trigger()
        {
            Value = true;
            Value = false;
        }
    }
}
