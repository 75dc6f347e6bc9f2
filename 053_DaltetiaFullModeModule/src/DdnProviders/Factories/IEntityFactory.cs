using Daltetia.Data;

#nullable disable

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Interface for entity factories using strategy pattern
    /// </summary>
    internal interface IEntityFactory
    {
        /// <summary>
        /// Creates an entity instance for the specified method
        /// </summary>
        /// <param name="objectNumber">The DDN object number</param>
        /// <param name="method">The DDN method</param>
        /// <returns>The created entity or null if the method is not supported</returns>
        EntityBase CreateEntity(int objectNumber, DdnMethod method);

        /// <summary>
        /// Determines if this factory can handle the given object number and method index
        /// </summary>
        /// <param name="objectNumber">The DDN object number</param>
        /// <param name="methodIndex">The method index</param>
        /// <returns>True if this factory can handle the combination</returns>
        bool CanHandle(int objectNumber, int methodIndex);
    }
}
