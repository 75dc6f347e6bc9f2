namespace Daltetia.ModuleConfig
{
    //Provides attachment info without actual content.  Simple DTO used for search and brief overview

    /// <summary>
    /// used to retrieve a document without the document content attached.  to retrieve actual document a separate call must be made
    /// </summary>
    public interface IPresetAttachmentInfo
    {
        /// <summary>
        /// position in presnetattachmentlist
        /// </summary>
        int Position { get; }

        /// <summary>
        /// the type of attachment applied to a preset
        /// </summary>
        PresetAttachmentType PresetType { get; }

        /// <summary>
        /// user displayed title for attachment
        /// </summary>
        string Title { get; }

        ///<summary>
        /// the stored byte size of the data in the db
        ///</summary>
        long Size { get; }
    }
}
