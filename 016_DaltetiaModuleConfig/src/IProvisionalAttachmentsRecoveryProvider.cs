using System.Collections.Generic;
using System.Linq;

namespace Daltetia.ModuleConfig
{
    //Essentially this represents a provisional user space where they can organize their published content as they see fit.
    //in v8 they will be able to throw a few hundred mb of stuff at a preset (move files from importlib permanentlibrarystore.db) 
    //and if the app crashes they have the option to recover them, or discard them so app sacrifice is properly handled

    public interface IProvisionalAttachmentsRecoveryProvider
    {
        /// <summary>
        /// True once the provisional attachment set differs from what was loaded, so callers know
        /// whether Commit or Delete has work to do.
        /// </summary>
        bool IsAltered { get; }
        IEnumerable<IProvisionalPresetAttachmentInfo> Items { get; }

        /// <summary>
        /// Creates a new provisional note; it becomes part of the preset's attachments only after
        /// Commit.
        /// </summary>
        IProvisionalPresetNoteAttachment CreateNote();

        /// <summary>
        /// Tests membership in Items before Delete acts on an entry.
        /// </summary>
        bool Contains(IProvisionalPresetAttachmentInfo item);

        /// <summary>
        /// Removes one provisional attachment; the bool reports whether it was removed.
        /// </summary>
        bool Delete(IProvisionalPresetAttachmentInfo item);

        //commit data changes, and rename provisional db to permanent storage (this needs to originate in a repository so that it can
        //complete IDriveModuleLibraryPreset<T>
        void Commit();

        //remove all traces of the provisional transaction or original preset as to ensure no PC://MDM or date server information 
        //clutters user space
        void Delete();
    }

}
