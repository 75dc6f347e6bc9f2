/*
 * Plain data describing one supported filter by shape code, caption, full name and group. Its
 * setters are internal, so only this assembly fills it, and it raises no change notifications.
 */
namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    using Daltetia.Data;
    using System.Diagnostics;

    [DebuggerDisplay("Name: {FullName}  Shape code:{ShapeId} {Group}")]
    public sealed class SupportedFilterViewModel
    {
        public int ShapeId { get; internal set; }
        public string Caption { get; internal set; }
        public string FullName { get; internal set; }
        public SupportedFilterGroup Group { get; internal set; }
    }
}
