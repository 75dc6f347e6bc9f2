#nullable enable

using System;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class InputChannelAffiliationAttribute
        : Attribute
    {
        public Type EntityType { get; }

        /// <summary>
        /// Throws unless an EntityBase can be assigned to entityType. This means the given type
        /// must be EntityBase or one of its base types.
        /// </summary>
        public InputChannelAffiliationAttribute(Type entityType)
        {
            if (!entityType.IsAssignableFrom(typeof(EntityBase)))
                throw new InvalidOperationException();

            EntityType = entityType;
        }
    }
}
