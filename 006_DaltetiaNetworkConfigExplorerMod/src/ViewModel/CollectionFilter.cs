using Prism.Mvvm;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    /// <summary>
    /// The filter text of one explorer list. One instance is shared by the list and all its networks,
    /// which refresh their views when Text changes.
    /// </summary>
    internal sealed class CollectionFilter : BindableBase
    {
        private string _text;

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }
    }
}
