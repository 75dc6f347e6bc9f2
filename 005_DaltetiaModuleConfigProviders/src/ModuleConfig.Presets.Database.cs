/*
 * Defines LiteDB document shapes for provisional preset state: per-preset attachment lists with
 * deleted entries and an altered flag, note text keyed by a Guid, and a wrapped preset with its
 * update time and altered flag.
 */
using LiteDB;
using Daltetia.Data;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig.Providers
{
	internal sealed class ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb
	{
		/// <summary>
		/// Both collections start empty, so a new record can have attachments added without first
		/// creating the lists.
		/// </summary>
		public ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb()
		{
			this.Attachments = new Collection<PresetAttachmentInfoLiteDb>();
			this.DeletedAttachments = new Collection<PresetAttachmentInfoLiteDb>();
		}

		/// <summary>
		/// BsonId makes the preset id the document key, so the collection holds one attachment
		/// record per preset.
		/// </summary>
		[BsonId]
		public Int32 PresetId { get; set; }

		public Boolean IsAltered { get; set; }

		public Collection<PresetAttachmentInfoLiteDb> Attachments { get; set; }

		public Collection<PresetAttachmentInfoLiteDb> DeletedAttachments { get; set; }
	}

	/// <summary>
	/// Stores note content as a separate document whose Guid is its key.
	/// </summary>
	internal sealed class ProvisionalNoteAttachmentLiteDb
	{
		[BsonId]
		public Guid Id { get; set; }

		public String Content { get; set; }
	}

	internal sealed class ProvisionalPresetLiteDb
	{
		public ProvisionalPresetLiteDb()
		{
			this.IsAltered = false;
		}

		public Int32 Id { get; set; }

		public DateTime UpdatedOn { get; set; }

		public Boolean IsAltered { get; set; }

		public DriveModuleLibraryPresetLiteDb Preset { get; set; }
	}
}
