/*
 * A stored LiteDB document that lists the import targets for a preset library, with a default
 * description and an empty target list when newly created.
 */
using System;
using System.Collections.Generic;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{

  [Serializable]
  public sealed class PresetLibraryImportIntention : IImportIntentionTargets
  {
    [BsonId]
    public int Id { get; set; }

    [BsonField]
    public List<ImportIntentionBase> Targets { get; set; }
    
    [BsonField]
    public string Description { get; set; }

    public PresetLibraryImportIntention()
    {
      this.Description = "Specifies how this preset library can imported by another user";
      this.Targets = new List<ImportIntentionBase>();
    }

    #region IImportIntentionTargets implementation
    /// <summary>
    /// BsonIgnore keeps the interface view out of the mapping; the list property above is the only
    /// stored copy.
    /// </summary>
    [BsonIgnore]
    IEnumerable<ImportIntentionBase> IImportIntentionTargets.Targets { get { return this.Targets; } }
    #endregion

  }



}
