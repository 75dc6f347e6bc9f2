using Daltetia.Data;
using System.Reflection;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// One property copy from a source entity onto its matched destination entity, queued for the
    /// bulk update.
    /// </summary>
    internal sealed class ActionItem
    {
        public PropertyInfo Property { get; set; }
        public EntityBase Source { get; set; }
        public EntityBase Target { get; set; }
        /// <summary>
        /// When HasRemappedValue is true, this is substituted in place of Source's
        /// raw Value during the bulk update. Used for the preset slot semantic
        /// remap path and the route input type remap path.
        /// </summary>
        public object RemappedValue { get; set; }
        public bool HasRemappedValue { get; set; }
    }
}
