#nullable enable
using System;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    [AttributeUsage(AttributeTargets.Property,AllowMultiple = false)]
    public sealed class OutputChannelAffiliationAttribute
        : Attribute
    {
        public Type EntityType { get; }
        /// <summary>
        /// Same rule as the input attribute: it throws unless entityType can be assigned to
        /// EntityBase.
        /// </summary>
        public OutputChannelAffiliationAttribute(Type entityType)
        {
            if (!typeof(EntityBase).IsAssignableFrom(entityType))
                throw new InvalidOperationException();

            EntityType = entityType;
        }
    }
}
