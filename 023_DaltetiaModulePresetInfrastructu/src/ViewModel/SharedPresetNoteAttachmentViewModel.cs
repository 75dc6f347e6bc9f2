/*
 * Exposes only the ordering position of a preset attachment for binding, caching it from the
 * subject at construction and writing changed values back. Unlike the note view model, it reads
 * and writes no title or content.
 */
namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    using Daltetia.ModuleConfig;

    public sealed class SharedPresetNoteAttachmentViewModel : AttachmentViewModelBase
    {
        private IProvisionalPresetAttachmentInfo _subject;
        private int _position;

        #region Initialization

        internal SharedPresetNoteAttachmentViewModel(IProvisionalPresetAttachmentInfo subject)
        {
            _subject = subject;
            _position = subject.Position;
        }

        #endregion Initialization

        #region Properties

        public override int Position
        {
            get { return _position; }
            set
            {
                if (SetProperty(ref _position, value))
                    _subject.Position = value;
            }
        }

        #endregion Properties

    }
}
