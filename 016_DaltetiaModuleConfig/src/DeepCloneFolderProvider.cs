/*
 * Parse deep-clones a folder tree, then walks the clone recursively and wraps every
 * DriveModulePresetInfo it finds in a PresetToCopy. It returns the cloned folder paired with that
 * list, whose Root links are set afterwards by DeepCloneFolder.Initialise.
 */
using System;
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Creates a deep clone of an arbitrary folder and collects all presets to be cloned.
    /// </summary>
    public sealed class DeepCloneFolderProvider
    {
        public DeepCloneFolder Parse( Folder sourceFolder )
        {
            var now = DateTime.Now;
            var clone = sourceFolder.DeepClone( null, now );

            var presetToMakeCopiesOf = new List<PresetToCopy>();
            ParsePresets( clone, p => presetToMakeCopiesOf.Add( new PresetToCopy( p ) ) );

            // The cast throws InvalidCastException if DeepClone does not return a Folder.
            return new DeepCloneFolder()
            {
                _folder = (Folder)clone,
                PresetsToCopy = presetToMakeCopiesOf
            };
        }

        private void ParsePresets( NodeBase node, Action<DriveModulePresetInfo> found )
        {
            // Presets are not descended into; other non-folder nodes are ignored.
            if ( node is DriveModulePresetInfo m )
                found( m );

            else if ( node is Folder f )
            {
                foreach ( var i in f._subItems )
                    ParsePresets( i, found );
            }
        }
    }
}
