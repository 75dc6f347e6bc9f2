/*
 * Duplicates a stored drive module library preset into the given slot as a new record with a fresh
 * serial number, then copies its attachment list. The new preset is inserted first, then an empty
 * attachments record linked to its Id. The source's attachments record is looked up by the source
 * preset's Id, and each entry is cloned with a new Id. Text notes get their content duplicated
 * into a new note record, while shared notes and PDFs keep pointing at the same resource.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class CopyNewDriveModulePresetProvider
    {
        public int Copy(LiteDbConnection connection, IDriveModuleLibraryPreset preset, int slotNumber)
        {
            var serialNo = Guid.NewGuid();

            var presetLiteDb = new DriveModuleLibraryPresetLiteDb
            {
                Authorisation = preset.Authorisation,
                InputChannel = preset.InputChannel,
                OutputChannels = preset.OutputChannels,
                SerialNo = serialNo,
                SlotNumber = slotNumber
            };

            connection.Presets.Insert(presetLiteDb);

            var presetAttachmentsInfoLiteDb = new DriveModuleLibraryPresetAttachmentsInfoLiteDb
            {
                PresetId = presetLiteDb.Id
            };

            connection.PresetAttachmentsInfo.Insert(presetAttachmentsInfoLiteDb);

            // When the source has no attachments record, the new preset keeps the empty one
            // inserted above.
            var attachmentsInfo = connection.PresetAttachmentsInfo.FindById(preset.Id);

            if (attachmentsInfo == null)
            {
                return presetLiteDb.Id;
            }

            foreach (var attachmentInfoToCopy in attachmentsInfo.Attachments)
            {
                var attachmentInfoCopy = (PresetAttachmentInfoLiteDb)attachmentInfoToCopy.Clone();
                attachmentInfoCopy.Id = Guid.NewGuid();

                presetAttachmentsInfoLiteDb.Attachments.Add(attachmentInfoCopy);

                // Any other attachment type throws after the preset and its attachments record are
                // already stored, and before the Update below saves the entries gathered so far.
                switch (attachmentInfoToCopy.PresetType)
                {
                    case PresetAttachmentType.TextNote:
                    {
                        var attachmentToCopy = connection.PresetNoteAttachments.FindOne(i => i.Id == attachmentInfoToCopy.ResourceId);
                        var copiedAttachment = new NoteAttachmentLiteDb
                        {
                            Id = Guid.NewGuid(),
                            Content = attachmentToCopy.Content
                        };

                        attachmentInfoCopy.ResourceId = copiedAttachment.Id;
                        connection.PresetNoteAttachments.Insert(copiedAttachment);
                        break;
                    }

                    case PresetAttachmentType.SharedTextNote:
                    case PresetAttachmentType.SharedPdf:
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            connection.PresetAttachmentsInfo.Update(presetAttachmentsInfoLiteDb);

            return presetLiteDb.Id;
        }
    }
}
