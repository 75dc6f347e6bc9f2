/*
 * Describes one supported filter shape by id, caption, full name and group, settable only within
 * its assembly.
 */
using System.Diagnostics;
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [DebuggerDisplay("Name: {FullName}  Shape code:{ShapeId}")]
    public sealed class SupportedFilterViewModel
    {
        public int ShapeId { get; internal set; }

        public string Caption { get; internal set; }

        public string FullName { get; internal set; }

        public SupportedFilterGroup Group { get; internal set; }
    }
}
