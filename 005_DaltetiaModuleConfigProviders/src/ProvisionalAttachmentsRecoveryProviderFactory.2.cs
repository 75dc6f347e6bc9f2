/*
 * Builds a recovery provider for the provisional attachments of one preset. Each note attachment
 * is paired with its provisional note record, looked up by resource id. Any other attachment type
 * throws NotImplementedException, so one such attachment stops the whole creation.
 */
using System;


namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class ProvisionalAttachmentsRecoveryProviderFactory
    {
        public IProvisionalAttachmentsRecoveryProvider Create(
            ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb attachmentsInfo,
            LiteDbConnection connection)
        {
            // A null attachments info throws InvalidOperationException rather than
            // ArgumentNullException.
            if (attachmentsInfo == null)
            {
                throw new InvalidOperationException();
            }

            var recoveryProvider = new ProvisionalAttachmentsRecoveryProvider(connection, attachmentsInfo);

            foreach (var attachInfo in attachmentsInfo.Attachments)
            {
                switch (attachInfo.PresetType)
                {
                    case PresetAttachmentType.NoteAttachment:
                        {
                            // LiteDB's FindById returns null when no note has this id, and that
                            // result is passed to Add unchanged.
                            var attach = connection.ProvisionalPresetNoteAttachments.FindById(attachInfo.ResourceId);
                            recoveryProvider.Add(attachInfo, attach);
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            return recoveryProvider;
        }
    }
}
