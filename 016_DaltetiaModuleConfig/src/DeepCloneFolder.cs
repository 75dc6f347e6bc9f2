using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// This class holds a deep copy of an arbitrary folder.
    /// It contains both the cloned folder and instructions for creating cloned presets.
    /// </summary>
    public sealed class DeepCloneFolder
    {
        internal Folder _folder;
        RootFolder _root;

        public void Initialise( RootFolder root )
        {
            _root = root;
            // Points every node in the copy at the target root, so Root must be assigned first;
            // _folder must already be set, since the walk starts from it.
            _setRoot( _folder );
        }

        /// <summary>
        /// Presets take the root and stop; folders take it and recurse into their children. Any
        /// other node type is left untouched.
        /// </summary>
        void _setRoot( NodeBase node )
        {
            if ( node is DriveModulePresetInfo dmp )
                dmp.Root = _root;
            else if ( node is Folder f )
            {
                f.Root = _root;
                foreach ( var n in f._subItems )
                {
                    _setRoot( n );
                }
            }
        }

        /// <summary>
        /// Name of the top-level folder.
        /// </summary>
        public string FolderName
        {
            get => _folder.Name;
            set => _folder.Name = value;
        }

        /// <summary>
        /// The presets that need to be cloned at installation time.
        /// </summary>
        public IEnumerable<PresetToCopy> PresetsToCopy { get; internal set; }
    }
}
