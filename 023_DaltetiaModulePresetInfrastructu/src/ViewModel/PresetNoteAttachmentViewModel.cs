/*
 * Wraps a provisional preset note attachment for binding. The constructor caches title, content
 * and position from the subject. Each setter writes back to the subject only when SetProperty
 * reports a real change, so assigning an equal value raises no notification and leaves the subject
 * untouched.
 */
namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    using Daltetia.ModuleConfig;

    public sealed class PresetNoteAttachmentViewModel : AttachmentViewModelBase
    {
        #region Fields

        private IProvisionalPresetAttachmentInfo _subject;

        /// <summary>
        /// This is the same object as _subject, seen through the note interface so Content can be
        /// read and written.
        /// </summary>
        private IProvisionalPresetNoteAttachment _noteSubject;

        private string _title;
        private string _content;
        private int _position;

        #endregion

        #region Properties

        internal IProvisionalPresetAttachmentInfo Subject
        {
            get { return _subject; }
        }

        public override int Position
        {
            get { return _position; }
            set
            {
                if (SetProperty(ref _position, value))
                    _subject.Position = value;
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (SetProperty(ref _title, value))
                    _subject.Title = value;
            }
        }

        public string Content
        {
            get { return _content; }
            set
            {
                if (SetProperty(ref _content, value))
                    _noteSubject.Content = _content;
            }
        }

        #endregion

        #region Initialization

        internal PresetNoteAttachmentViewModel(IProvisionalPresetAttachmentInfo subject)
        {
            _title = subject.Title;
            _subject = subject;
            // The cast throws InvalidCastException if the subject does not also implement
            // IProvisionalPresetNoteAttachment, so only note attachments can be wrapped.
            _noteSubject = (IProvisionalPresetNoteAttachment)subject;
            // Position is read from the subject here so it matches the stored value.
            _position = subject.Position;
            _content = _noteSubject.Content;
        }

        #endregion
    }
}
