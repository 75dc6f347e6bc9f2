using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Exceptions;
using Daltetia.FullMode.Module.DdnProviders.Factories;
using System;
using System.Collections.ObjectModel;

namespace Daltetia.FullMode.Module.DdnProviders
{
    /// <summary>
    /// Converter for transforming DDN file structures into EntityBase objects.
    /// This is the main entry point for DDN file conversion.
    /// </summary>
    /// <remarks>
    /// Uses the Factory pattern with EntityFactoryRegistry to support extensible object types.
    /// New object types can be added by registering custom factories without modifying this class.
    /// </remarks>
    internal sealed class DdnToEntityConverter
    {
        private readonly EntityFactoryRegistry _factoryRegistry;

        /// <summary>
        /// Create a new converter with the default factory registry.
        /// </summary>
        public DdnToEntityConverter()
        {
            _factoryRegistry = new EntityFactoryRegistry();
        }

        /// <summary>
        /// Create a new converter with a custom factory registry.
        /// </summary>
        /// <param name="factoryRegistry">The factory registry to use.</param>
        public DdnToEntityConverter(EntityFactoryRegistry factoryRegistry)
        {
            // A null registry is rejected here, so Convert can rely on _factoryRegistry never
            // being null.
            _factoryRegistry = factoryRegistry ?? throw new ArgumentNullException(nameof(factoryRegistry));
        }

        /// <summary>
        /// Convert a DDN file data to a collection of EntityBase objects.
        /// </summary>
        /// <param name="ddnData">The parsed DDN file data.</param>
        /// <returns>A collection of converted entities.</returns>
        public Collection<EntityBase> Convert(DdnFileData ddnData)
        {
            if (ddnData == null)
                throw new ArgumentNullException(nameof(ddnData));

            Collection<EntityBase> entities = new Collection<EntityBase>();

            // With no objects, the result is an empty collection rather than an exception.
            if (ddnData.Objects == null)
                return entities;

            // Output order follows the dictionary's enumeration order, which is not guaranteed to
            // be the object-number order.
            foreach (DdnObject obj in ddnData.Objects.Values)
            {
                // Null objects and null method maps are skipped silently rather than treated as
                // errors.
                if (obj == null || obj.Methods == null)
                    continue;

                foreach (DdnMethod method in obj.Methods.Values)
                {
                    if (method == null)
                        continue;

                    try
                    {
                        // A null result means no factory created an entity for that object and
                        // method, and the method is left out of the output.
                        EntityBase entity = _factoryRegistry.CreateEntity(obj.ObjectNumber, method);
                        if (entity != null)
                        {
                            entities.Add(entity);
                        }
                    }
                    catch (DdnFileException)
                    {
                        // Re-throw our own exceptions
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any non-format failure stops the whole conversion; entities already
                        // built are discarded with the partial collection.
                        throw new DdnFileException(
                                $"Unexpected error converting object {obj.ObjectNumber}, method {method.Mindex}", ex)
                            .WithContext(obj.ObjectNumber, method.Mindex);
                    }
                }
            }

            return entities;
        }
    }
}
