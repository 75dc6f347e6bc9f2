using System;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
	internal sealed class CopyNewDriveModulePresetProvider
	{
		/// <summary>
		/// Inserts a new preset with a fresh serial number at the given slot, links a new
		/// attachments record to it, copies the source's attachments, and returns the new preset
		/// id.
		/// </summary>
		public int Copy(LiteDbConnection connection, IDriveModuleLibraryPreset preset, int slotNumber)
		{
			var presetIdentifier = Guid.NewGuid();

			DriveModuleLibraryPresetLiteDb dbPreset = new DriveModuleLibraryPresetLiteDb
			{
				Authorisation = preset.Authorisation,
				InputChannel = preset.InputChannel,
				OutputChannels = preset.OutputChannels,
				SerialNo = presetIdentifier,
				SlotNumber = slotNumber
			};
			connection.Presets.Insert(dbPreset);

			// This must follow the preset insert, because the insert assigns dbPreset.Id, which
			// PresetId needs.
			DriveModuleLibraryPresetAttachmentsInfoLiteDb dbAttachInfo = new DriveModuleLibraryPresetAttachmentsInfoLiteDb
			{
				PresetId = dbPreset.Id
			};
			connection.PresetAttachmentsInfo.Insert(dbAttachInfo);


			// The source record is looked up by the source preset's Id. Without one, the new
			// record stays empty as inserted.
			var dbCurrentPresetAttachInfo = connection.PresetAttachmentsInfo.FindById(preset.Id);
			if (dbCurrentPresetAttachInfo != null)
			{
				foreach (var attachmentInfoToCopy in dbCurrentPresetAttachInfo.Attachments)
				{
					// shallow copy means that the master or user library will have its original repoId value
					// Later, we reset the repository GUID, thus the copied attachment values
					//  holds a mismatch repo ID. This is expected and by design.
					var attachCopy = (PresetAttachmentInfoLiteDb)attachmentInfoToCopy.Clone();
					// A new Id keeps the copy distinct from the source attachment it was cloned
					// from.
					attachCopy.Id = Guid.NewGuid();
					dbAttachInfo.Attachments.Add(attachCopy);

					switch (attachmentInfoToCopy.PresetType)
					{
						case PresetAttachmentType.NoteAttachment:
							var note = connection.PresetNoteAttachments.FindOne(i => i.Id == attachmentInfoToCopy.ResourceId);
							// Expect presets to support not more than one notes attachments
							// No database constraints to prevent this, but only support one note for Presets

							var noteCopy = new NoteAttachmentLiteDb { Id = attachCopy.Id, Content = note.Content };

							// Different from template and antecendent to presets,
							// attchment Guid is _not_ parent entity Guid
							attachCopy.ResourceId = attachCopy.Id;

							connection.PresetNoteAttachments.Insert(noteCopy);
							break;
						// Only notes get their content copied. These types keep just the cloned
						// info entry.
						case PresetAttachmentType.CircuitDiagram:
						case PresetAttachmentType.DataFile:
						case PresetAttachmentType.Calculation:
						case PresetAttachmentType.Measurement:
							break;
						default:
							// An unknown type throws after the preset and its attachments record
							// were already inserted.
							throw new NotImplementedException();
					}
				}
				// This saves the attachments added after the initial insert.
				connection.PresetAttachmentsInfo.Update(dbAttachInfo);
			}

			return dbPreset.Id;
		}
	}
}
