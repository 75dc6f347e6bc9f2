using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Represents an archive resource index item
    /// </summary>
    [SuppressMessage("Sonar Code Smell", "S1118:Utility classes should not have public constructors", Justification = "Class is used for serialization")]
    [SuppressMessage("Design", "SA1402:File may only contain a single type", Justification = "Archive resource index item type(s) share file so name lookup is trivial")]
    [SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "type name contains type discriminator")]
    [System.Serializable]
    public abstract class ArchiveResourceIndexItemBase
    {
        /// <summary>
        /// The resource key
        /// </summary>
        public string ResourceKey { get; set; }
    }

    /// <summary>
    /// Represents an archive resource index item
    /// </summary>
    [SuppressMessage("Sonar Code Smell", "S1118:Utility classes should not have public constructors", Justification = "Class is used for serialization")]
    [SuppressMessage("Design", "SA1402:File may only contain a single type", Justification = "Archive resource index item type(s) share file so name lookup is trivial")]
    [SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "type name contains type discriminator")]
    [System.Serializable]
    public sealed class ArchiveResourceIndexLiteDb
    {
        /// <summary>
        /// Gets or sets the id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the items
        /// </summary>
        public Collection<ArchiveResourceIndexItemBase> Items { get; set; }

        /// <summary>
        /// Items starts as an empty collection, so a freshly constructed index never holds a null
        /// list before items are added.
        /// </summary>
        public ArchiveResourceIndexLiteDb()
        {
            Items = new();
        }
    }
}
