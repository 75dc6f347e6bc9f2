/*
 * Common base for attachment view models, each exposing a settable ordering position.
 */
namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    using Prism.Mvvm;

    public abstract class AttachmentViewModelBase : BindableBase
    {
        public abstract int Position { get; set; }
    }
}
