/*
 * Stores how a preset library may be imported, as one LiteDB document with an id, a list of
 * targets and a description.
 */
using System;
using System.Collections.Generic;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
    [Serializable()]
    public sealed class PresetLibraryImportIntention : IImportIntentionTargets
    {
        /// <summary>
        /// Starts with a default description and an empty list, so a new instance never has a null
        /// Targets.
        /// </summary>
        public PresetLibraryImportIntention()
        {
            Description = "Specifies how this preset library can imported by another user";
            Targets = new List<ImportIntentionBase>();
        }

		#region IImportIntentionTargets Members

		[property: BsonId]
		public int Id { get; set; }

		[property: BsonField]
		public List<ImportIntentionBase> Targets { get; set; }

		[property: BsonField]
		public string Description { get; set; }

		/// <summary>
		/// Exposes the same list read-only through the interface; it is ignored by the BSON mapper,
		/// so the data is stored only once.
		/// </summary>
		[property: BsonIgnore]
		IEnumerable<ImportIntentionBase> IImportIntentionTargets.Targets => Targets;
 
		#endregion

    }
}
