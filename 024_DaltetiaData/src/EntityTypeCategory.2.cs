/*
 * Holds a set of entity types and tests membership by exact runtime type, so a subclass of a
 * listed type does not match. Null entities or types return false rather than throwing.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Data
{
    /// <summary>
    /// Define a category that is valid within the context of an enclosing module.
    /// </summary>
    public sealed class EntityTypeCategory
    {
        private readonly HashSet<Type> _types;

        public EntityTypeCategory(IEnumerable<Type> types)
        {
            if (types == null) throw new ArgumentNullException("types");
            // Copies the input into a HashSet, so duplicate types collapse into one entry.
            _types = new HashSet<Type>(types);
        }

        public IReadOnlyCollection<Type> Types
        {
            get { return _types; }
        }

        public bool Contains(EntityBase entity)
        {
            return entity!=null && _types.Contains(entity.GetType());
        }

        public bool Contains(Type type)
        {
            return type!=null && _types.Contains(type);
        }
    }
}
