/*
 * Wraps one provisional note, meaning its attachment entry and its content document, and debounces
 * edits into LiteDB writes. Changing Title, Content or Position sets IsAltered and re-arms a
 * one-shot timer one second out, so edits in quick succession keep pushing the save back. AutoSave
 * compares the cached fields with the stored records, raises Revision once if anything differs,
 * and writes through the parent's Connection and AttachmentsInfoSubject. SyncRoot serializes timer
 * changes, AutoSave and Dispose. The internal fields, including the timer, are set by
 * ProvisionalAttachmentsRecoveryProvider when it builds the wrapper.
 */
using Daltetia.Host.Infrastructure;
using System;
using System.Text;
using System.Threading;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class ProvisionalPresetNoteAttachment : IProvisionalPresetAttachmentInfo, IProvisionalPresetNoteAttachment, IDisposable
    {
        internal string _content;
        internal string _title;
        internal Timer _autoSaveTimer;
        internal int _position;

        private readonly ProvisionalNoteAttachmentLiteDb _noteSubject;
        private readonly PresetAttachmentInfoLiteDb _attachmentInfo;
        private bool _isDisposed;
        private readonly ProvisionalAttachmentsRecoveryProvider _parent;

        public object SyncRoot { get; }

        public PresetAttachmentInfoLiteDb Subject => _attachmentInfo;

        internal ProvisionalPresetNoteAttachment(PresetAttachmentInfoLiteDb attachmentInfo, ProvisionalAttachmentsRecoveryProvider provisionalAttachmentsRecoveryProvider, ProvisionalNoteAttachmentLiteDb provisionalNote)
        {
            _attachmentInfo = attachmentInfo;
            _parent = provisionalAttachmentsRecoveryProvider;
            _noteSubject = provisionalNote;
            SyncRoot = new object();
        }

        public PresetAttachmentType PresetType => PresetAttachmentType.TextNote;

        public bool IsAltered { get; internal set; }

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    IsAltered = true;
                    lock (SyncRoot)
                    {
                        // A due time of 1000 ms with an infinite period fires once. Calling it
                        // again restarts the one-second wait.
                        _autoSaveTimer.Change(1000, Timeout.Infinite);
                    }
                }
            }
        }

        public string Content
        {
            get => _content;
            set
            {
                if (_content != value)
                {
                    _content = value;
                    IsAltered = true;
                    lock (SyncRoot)
                    {
                        _autoSaveTimer.Change(1000, Timeout.Infinite);
                    }
                }
            }
        }

        public int Position
        {
            get => _position;
            set
            {
                if (_position != value)
                {
                    _position = value;
                    IsAltered = true;

                    lock (SyncRoot)
                    {
                        _autoSaveTimer.Change(1000, Timeout.Infinite);
                    }
                }
            }
        }

        internal void AutoSave(object state)
        {
            lock (SyncRoot)
            {
                if (_isDisposed)
                {
                    return;
                }

                // A setter that re-armed the timer before this lock was taken has already stored
                // its value, which this save writes anyway. Stopping the timer here avoids a
                // redundant second save.
                _autoSaveTimer.Change(Timeout.Infinite, Timeout.Infinite);

                // Change is detected by comparing with the stored records rather than by
                // IsAltered, so a value set and then set back writes nothing.
                bool hasContentChanged = _noteSubject.Content != _content;
                bool hasTitleChanged = _attachmentInfo.Title != _title;
                bool hasPositionChanged = _attachmentInfo.Position != _position;

                bool hasAnyChange = hasPositionChanged || hasTitleChanged || hasContentChanged;
                if (hasAnyChange)
                {
                    // Revision rises by one per save, however many fields changed. For example, a
                    // title and content edit in the same second gives +1. Commit relies on this to
                    // detect updates.
                    _attachmentInfo.Revision++;
                }

                if (hasContentChanged)
                {
                    _noteSubject.Content = _content;
                    // Size is the UTF-16 byte count, for example "abc" gives 6.
                    _attachmentInfo.Size = Encoding.Unicode.GetByteCount(_content);

                    _parent.Connection.ProvisionalPresetNoteAttachments.Update(_noteSubject);
                }

                if (hasAnyChange)
                {
                    _attachmentInfo.Title = _title;
                    _attachmentInfo.Position = _position;
                    // The record is saved with IsAltered true, marking the preset as having
                    // uncommitted edits.
                    _parent.AttachmentsInfoSubject.IsAltered = true;

                    _parent.Connection.ProvisionalPresetsAttachmentsInfo.Update(_parent.AttachmentsInfoSubject);
                }
            }
        }

        /// <summary>
        /// Because _isDisposed is set inside the lock, an AutoSave callback that runs after
        /// disposal returns without writing.
        /// </summary>
        void Dispose(bool disposing)
        {   
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // System.Threading.Timer.Dispose() returns without waiting for a callback
                    // already running.
                    //Ensure to finish current save and then dispose
                    lock (SyncRoot)
                    {
                        _autoSaveTimer.DisposeOf();
                        _isDisposed = true;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
