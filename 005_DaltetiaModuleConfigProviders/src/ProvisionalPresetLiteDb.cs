using System;

namespace Daltetia.ModuleConfig.Providers
{
    //Provisional Presets: Are objects to keep track of provisional/altered/new/unsaved preset objects achieved when modifying an existing preset.
    //  They are also a backup in case anything fails.
    internal sealed class ProvisionalPresetLiteDb
    {
        /// <summary>
        /// With no BsonId attribute, LiteDB uses the property named Id as the document key by
        /// convention.
        /// </summary>
        public int Id { get; set; }

        public DateTime UpdatedOn { get; set; }

        public bool IsAltered { get; set; }

        public DriveModuleLibraryPresetLiteDb Preset { get; set; }

        public ProvisionalPresetLiteDb()
        {
            IsAltered = false;
        }
    }
}
