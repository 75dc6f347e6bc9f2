namespace Daltetia.Security
{
    /// <summary>
    /// Provides base class for a brand information.
    /// </summary>
    public abstract class AuthorisedBrandInfoBase
    {
        /// <summary>
        /// Gets a unique brand identifier.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets a unique brand name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Initialises a new instance of the <see cref="AuthorisedBrandInfoBase"/>
        /// class with a given name.
        /// </summary>
        /// <param name="id">Unqiue brand identifier.</param>
        /// <param name="name">Unique brand name.</param>
        internal AuthorisedBrandInfoBase(
            string id,
            string name)
        {
            // The constructor is internal, so derived brand types can only be created within this
            // assembly.
            Id = id;
            Name = name;
        }
    }
}
