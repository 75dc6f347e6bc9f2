/*
 * Keeps an unsaved working copy of one preset's attachments in LiteDB, so edits survive a crash
 * until they are committed. _attachmentsInfoSubject is the provisional info record and _models
 * holds one ProvisionalPresetNoteAttachment per live note. Each note auto-saves through Connection
 * and AttachmentsInfoSubject. CreateNote and Add fill _models, Delete(item) moves an entry into
 * DeletedAttachments, and Commit compares the provisional record with the committed one by Id and
 * Revision. From that comparison it inserts, updates or deletes note content, then overwrites the
 * committed attachment list. Delete() removes every provisional record for the preset. SyncRoot
 * guards _models and the shared record in CreateNote, both Delete methods and Dispose.
 */
using Daltetia.Host.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class ProvisionalAttachmentsRecoveryProvider : IProvisionalAttachmentsRecoveryProvider, IDisposable
    {
        private List<IProvisionalPresetAttachmentInfo> _models;
        private LiteDbConnection _connection;
        private ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb _attachmentsInfoSubject;
        private bool _isDisposed;

        public ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb AttachmentsInfoSubject => _attachmentsInfoSubject;

        public object SyncRoot { get; }
        public LiteDbConnection Connection => _connection;

        /// <summary>
        /// Returns a copy, so callers can enumerate while notes are being added or removed.
        /// </summary>
        public IEnumerable<IProvisionalPresetAttachmentInfo> Items => _models.ToList();

        /// <summary>
        /// False when no provisional record was supplied.
        /// </summary>
        public bool IsAltered => _attachmentsInfoSubject != null && _attachmentsInfoSubject.IsAltered;

        public ProvisionalAttachmentsRecoveryProvider(LiteDbConnection connection, ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb attachmentsInfo)
        {
            SyncRoot = new object();
            _models = new List<IProvisionalPresetAttachmentInfo>();
            _connection = connection;
            _attachmentsInfoSubject = attachmentsInfo;
        }

        public IProvisionalPresetNoteAttachment CreateNote()
        {
            ProvisionalPresetNoteAttachment note;
            ProvisionalNoteAttachmentLiteDb provisionalNote;
            PresetAttachmentInfoLiteDb attachmentInfo;
            lock (SyncRoot)
            {
                // The note content gets its own Guid. ResourceId links the attachment entry to
                // this content document.
                provisionalNote = new ProvisionalNoteAttachmentLiteDb { Id = Guid.NewGuid(), Content = string.Empty };
                //save changes at the moment of create, can be saved later without issue
                _connection.ProvisionalPresetNoteAttachments.Insert(provisionalNote);

                // Position is one past the highest current position, or 0 if there are no notes.
                // Example: notes at positions 0 and 3 give the new note 4. Title is left at its
                // default.
                attachmentInfo = new PresetAttachmentInfoLiteDb
                { Id = Guid.NewGuid(), Position = _models.Any() ? _models.Max(i => i.Position) + 1 : 0, PresetType = PresetAttachmentType.TextNote, ResourceId = provisionalNote.Id };
                _attachmentsInfoSubject.Attachments.Add(attachmentInfo);
                _attachmentsInfoSubject.IsAltered = true;

                // The cached fields are copied from the records and IsAltered starts false, so the
                // first AutoSave finds no difference until a setter changes a value.
                note = new ProvisionalPresetNoteAttachment(attachmentInfo, this, provisionalNote)
                { _title = attachmentInfo.Title, _content = provisionalNote.Content, _position = attachmentInfo.Position, IsAltered = false };
                // The timer is created stopped, with an infinite due time; only the note's setters
                // arm it.
                note._autoSaveTimer = new Timer(note.AutoSave, null, Timeout.Infinite, Timeout.Infinite);

                //save provisional information flags as altered, altered flag becomes unsaved if the application is closed/crashed
                _attachmentsInfoSubject.IsAltered = true;
                // Persists the record with the new entry, so the note can be found again after a
                // restart.
                _connection.ProvisionalPresetsAttachmentsInfo.Update(_attachmentsInfoSubject);

                _models.Add(note);
            }

            return note;
        }

        public bool Contains(IProvisionalPresetAttachmentInfo item)
        {
            throw new NotImplementedException();
        }

        public bool Delete(IProvisionalPresetAttachmentInfo item)
        {
            bool result = true;
            // Only note attachments are supported; any other implementation throws
            // NotSupportedException.
            if (item is ProvisionalPresetNoteAttachment note)
            {
                lock (SyncRoot)
                {
                    //Cancel pending auto save
                    lock (note.SyncRoot)
                    {
                        // Stopping the timer under the note's lock prevents a new AutoSave from
                        // starting. A callback that is already queued returns early once the note
                        // is disposed below.
                        note._autoSaveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }

                    // result reports whether the entry was actually present in the live list.
                    result = _attachmentsInfoSubject.Attachments.Remove(note.Subject);
                    //delete on commit
                    _attachmentsInfoSubject.DeletedAttachments.Add(note.Subject);

                    //Again, this change will not persist after close.
                    _attachmentsInfoSubject.IsAltered = true;
                    _connection.ProvisionalPresetsAttachmentsInfo.Update(_attachmentsInfoSubject);
                    _models.Remove(note);
                    // The note is disposed last, after its entry has moved to DeletedAttachments
                    // and the record is saved.
                    note.Dispose();
                }

                return result;
            }

            throw new NotSupportedException($"{item.GetType()} not supported");
        }

        public void Commit()
        {
            // The committed record for the same PresetId is the baseline that decides what is new,
            // changed or removed.
            var commited = _connection.PresetAttachmentsInfo.FindById(_attachmentsInfoSubject.PresetId);
            var originalIds = commited.Attachments.Select(i => i.Id);
            // New entries are those whose Id does not appear in the committed list.
            var newAttachments = _attachmentsInfoSubject.Attachments.Where(a => !originalIds.Contains(a.Id));
            // Pairs entries by Id. A pair counts as changed only when the Revisions differ; for
            // example, committed Revision 2 against provisional 3 after one AutoSave. ToList fixes
            // the set before any writes happen.
            var updatedAttachments = _attachmentsInfoSubject.Attachments.Join(commited.Attachments, n => n.Id, o => o.Id, (n, o) => (latest: n, committed: o));
            var changedAttachments = updatedAttachments.Where(i => i.committed.Revision != i.latest.Revision).ToList();

            var provisionalNoteAttachment = _models.OfType<ProvisionalPresetNoteAttachment>().ToList();
            foreach (var item in newAttachments)
            {
                switch (item.PresetType)
                {
                    case PresetAttachmentType.TextNote:
                        // First throws if no in-memory note has this entry's Id.
                        var note = provisionalNoteAttachment.First(i => i.Subject.Id == item.Id);
                        // The committed content reuses the provisional content's ResourceId, so
                        // both collections share one key.
                        _connection.PresetNoteAttachments.Insert(new NoteAttachmentLiteDb { Id = note.Subject.ResourceId, Content = note.Content });
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            //these are changed attachments
            foreach (var item in changedAttachments)
            {
                switch (item.committed.PresetType)
                {
                    case PresetAttachmentType.TextNote:
                        var note = provisionalNoteAttachment.First(i => i.Subject.Id == item.latest.Id);
                        // Copies the latest in-memory text into the stored committed note.
                        var storedNote = _connection.PresetNoteAttachments.FindById(note.Subject.ResourceId);
                        storedNote.Content = note.Content;
                        _connection.PresetNoteAttachments.Update(storedNote);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            var deleted = _attachmentsInfoSubject.DeletedAttachments.Where(i => i.Id != Guid.Empty).ToList();
            foreach (var item in deleted)
            {
                switch (item.PresetType)
                {
                    case PresetAttachmentType.TextNote:
                        // Removes the content from both the committed and provisional collections.
                        _connection.PresetNoteAttachments.Delete(item.ResourceId);
                        _connection.ProvisionalPresetNoteAttachments.Delete(item.ResourceId);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            // Cleared so that a later Commit does not repeat these deletions.
            _attachmentsInfoSubject.DeletedAttachments.Clear();

            commited.Attachments.Clear();
            // After this assignment the committed and provisional records refer to the same
            // collection object in memory.
            commited.Attachments = _attachmentsInfoSubject.Attachments;
            _attachmentsInfoSubject.IsAltered = false;

            // The committed record is written first; then the provisional one is saved with
            // IsAltered false.
            _connection.PresetAttachmentsInfo.Upsert(commited);
            _connection.ProvisionalPresetsAttachmentsInfo.Update(_attachmentsInfoSubject);
        }

        /// <summary>
        /// Rebuilds a wrapper from records already stored, using the same initial state as
        /// CreateNote. A null content record is skipped, so that entry gets no in-memory note.
        /// </summary>
        internal void Add(PresetAttachmentInfoLiteDb attachmentInfo, ProvisionalNoteAttachmentLiteDb note)
        {
            //this can happen if a file is missing or losing connection
            if (note == null)
                return;

            var provisionalNote = new ProvisionalPresetNoteAttachment(attachmentInfo, this, note)
            { _title = attachmentInfo.Title, _content = note.Content, _position = attachmentInfo.Position, IsAltered = false };
            provisionalNote._autoSaveTimer = new Timer(provisionalNote.AutoSave, null, Timeout.Infinite, Timeout.Infinite);
            _models.Add(provisionalNote);
        }

        /// <summary>
        /// Discards the provisional work: content for both live and deleted entries, then the
        /// provisional info record for this PresetId. Committed data is not touched.
        /// </summary>
        public void Delete()
        {
            lock (SyncRoot)
            {
                foreach (var item in _attachmentsInfoSubject.Attachments.Union(_attachmentsInfoSubject.DeletedAttachments))
                {
                    switch (item.PresetType)
                    {
                        case PresetAttachmentType.TextNote:
                            _connection.ProvisionalPresetNoteAttachments.DeleteMany(i => i.Id == item.ResourceId);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }

                _connection.ProvisionalPresetsAttachmentsInfo.DeleteMany(i => i.PresetId == _attachmentsInfoSubject.PresetId);
            }
        }

        /// <summary>
        /// Disposes each note under SyncRoot; the _isDisposed flag makes any later call do nothing.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    lock (SyncRoot)
                    {
                        foreach (var item in _models)
                        {
                            item.DisposeOf();
                        }
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
