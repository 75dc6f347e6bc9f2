/*
 * Holds one drive-module library preset as plain data, and links a folder tree of presets back to
 * its root. NodeLinkerProvider.Parse walks a RootFolder depth-first. It gives every folder and
 * preset a Parent, which is the folder that contains it, and a Root, which is the tree's root, so
 * nodes can navigate upward afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
    [DebuggerDisplay(@"Key={Id} {SerialNo} {OutputChannels.Count}-way")]
    internal sealed class DriveModuleLibraryPreset: IDriveModuleLibraryPreset
    {
        private readonly string _source;
        #region IDriveModuleLibraryPreset Members

        public int Id { get; internal set; }

        public Guid SerialNo { get; internal set; }

        public AuthorisationInfo Authorisation { get; internal set; }

        public InputDspConfig InputChannel { get; internal set; }

        public Collection<OutputDspConfig> OutputChannels { get; internal set; }

        public int SlotNumber { get; set; }

        public System.Collections.Generic.IEnumerable<IPresetAttachmentInfo> Attachments { get; internal set; }

        #endregion IDriveModuleLibraryPreset Members

        #region Constructor

        internal DriveModuleLibraryPreset(string source)
        {
            _source = source;
        }

        #endregion Constructor
    }

    internal sealed class NodeLinkerProvider
    {       
        /// <summary>
        /// Presets are leaves and end the recursion. Nodes that are neither a preset nor a folder
        /// are left untouched.
        /// </summary>
        private void _parse(RootFolder root, Folder parent, NodeBase subject)
        {
            var asPrst = subject as DriveModulePresetInfo;
            if (asPrst != null)
            {
                asPrst.Parent = parent;
                asPrst.Root = root;
                return;
            }
            var asFolder = subject as Folder;
            if (asFolder != null)
            {
                asFolder.Parent = parent;
                asFolder.Root = root;
                foreach(var sub in asFolder._subItems)
                {
                    _parse(root, asFolder, sub);
                }
            }
        }

        public void Parse(RootFolder node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node), "Value expected");
            }
            // The root becomes its own Root and keeps whatever Parent it had. Its direct children
            // get the root as both Parent and Root.
            node.Root = node;
            node._subItems.ToList().ForEach(n => _parse(node, node, n));
        }
    }
}
