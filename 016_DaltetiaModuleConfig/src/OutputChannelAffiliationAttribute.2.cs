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
        /// Same rule as the input attribute: it throws unless EntityBase can be assigned to
        /// entityType.
        /// </summary>
        public OutputChannelAffiliationAttribute(Type entityType)
        {
            if (!entityType.IsAssignableFrom(typeof(EntityBase)))
                throw new InvalidOperationException();

            EntityType = entityType;
        }
    }
}
