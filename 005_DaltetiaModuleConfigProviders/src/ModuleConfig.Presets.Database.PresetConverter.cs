/*
 * Describes one preset attachment as stored in the LiteDB database: its position, type, title,
 * size, resource and own identifiers and revision, with a member-wise copy through Clone.
 */
using LiteDB;
using Daltetia.Data;
using System;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig.Providers
{
	internal sealed class PresetAttachmentInfoLiteDb : ICloneable
	{
		public Int32 Position
		{
			get;
			set;
		}

		public PresetAttachmentType PresetType
		{
			get;
			set;
		}

		public String Title
		{
			get;
			set;
		}

		public Int64 Size
		{
			get;
			set;
		}

		public Guid ResourceId
		{
			get;
			set;
		}

		public Guid Id
		{
			get;
			set;
		}

		public Int32 Revision
		{
			get;
			set;
		}

		/// <summary>
		/// Copies each property into a new instance; all are value types except Title, whose string
		/// reference is shared, and since strings are immutable later edits to either object do not
		/// affect the other.
		/// </summary>
		public Object Clone()
		{
			var attachmentInfoLiteDb = new PresetAttachmentInfoLiteDb
			{
				Id = this.Id,
				Position = this.Position,
				PresetType = this.PresetType,
				ResourceId = this.ResourceId,
				Revision = this.Revision,
				Size = this.Size,
				Title = this.Title
			};

			return attachmentInfoLiteDb;
		}
	}
}
