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
        /// Throws unless entityType can be assigned to EntityBase. This means the given type
        /// must be EntityBase or one of its subclasses.
        /// </summary>
        public InputChannelAffiliationAttribute(Type entityType)
        {
            if (!typeof(EntityBase).IsAssignableFrom(entityType))
                throw new InvalidOperationException();

            EntityType = entityType;
        }
    }
}
