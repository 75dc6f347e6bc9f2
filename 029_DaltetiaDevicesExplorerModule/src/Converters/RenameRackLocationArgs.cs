/*
 * Carries a view group together with the new name requested for it.
 */
using System.Windows.Data;

namespace Daltetia.Devices.Explorer.Module.Converters
{
    public sealed class RenameRackLocationArgs
    {
        public CollectionViewGroup Group { get; set; }
        public string NewName { get; set; }
    }
}
