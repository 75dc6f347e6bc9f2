/*
 * Persisted attachment record for a preset, holding its position, type, title, size and ids, with
 * a member-by-member copy.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
	internal sealed class PresetAttachmentInfoLiteDb : ICloneable
	{
		public int Position { set; get; }
		public PresetAttachmentType PresetType { set; get; }
		public string Title { get; set; }
		public long Size { get; set; }
		public Guid ResourceId { set; get; }
		public Guid Id { set; get; }
		public int Revision { set; get; }

		/// <summary>
		/// Copies all seven properties into a new instance; a property added later must also be
		/// added here, or clones will carry its default value.
		/// </summary>
		public object Clone()
		{
			var preset = new PresetAttachmentInfoLiteDb
			{
				Id		   = Id,
				Position	= Position,
				PresetType = PresetType,
				ResourceId = ResourceId,
				Revision   = Revision,
				Size	   = Size,
				Title	  = Title,
			};

			return preset;
		}
	}
}
