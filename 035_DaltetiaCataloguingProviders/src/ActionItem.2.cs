using Daltetia.Data;
using System.Reflection;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Represents an action item
    /// </summary>
    internal sealed class ActionItem
    {
        /// <summary>
        /// The underlying property info
        /// </summary>
        public PropertyInfo Property { get; set; }

        /// <summary>
        /// The underlying source entity
        /// </summary>
        public EntityBase Source { get; set; }

        /// <summary>
        /// The underlying target entity
        /// </summary>
        public EntityBase Target { get; set; }

        /// <summary>
        /// The underlying remapped value
        /// </summary>
        public object RemappedValue { get; set; }

        /// <summary>
        /// Returns if the object has a remapped value
        /// </summary>
        public bool HasRemappedValue { get; set; }
    }
}
