using System;
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Configuration;

#nullable disable

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Registry for entity factories
    /// </summary>
    internal sealed class EntityFactoryRegistry
    {
        /// <summary>
        /// Order matters: the first factory whose CanHandle accepts a combination wins, and later
        /// registrations are only tried after the built-in ones.
        /// </summary>
        private readonly List<IEntityFactory> _factories;
        /// <summary>
        /// Keyed by object number and method index. Misses are cached as null so unknown pairs skip
        /// the factory scan on later lookups.
        /// </summary>
        private readonly Dictionary<(int objectNumber, int methodIndex), IEntityFactory> _factoryCache;

        public EntityFactoryRegistry()
        {
            _factories = new List<IEntityFactory>
            {
                new DeviceSettingsEntityFactory(),
                new SoftwareVersionsEntityFactory(),
                new DspPanelEntityFactory(),
                new PowerSupplyEntityFactory(),
                new AmpChannelEntityFactory(),
                new DriverChannelEntityFactory()
            };

            _factoryCache = new Dictionary<(int, int), IEntityFactory>();
        }

        /// <summary>
        /// Creates an entity instance based on object number and method
        /// </summary>
        /// <param name="objectNumber">The DDN object number</param>
        /// <param name="method">The DDN method</param>
        /// <returns>An entity instance or null if no factory can handle the combination</returns>
        public EntityBase CreateEntity(int objectNumber, DdnMethod method)
        {
            // A null method yields null rather than throwing, matching the "no factory" result.
            if (method == null) return null;

            var factory = GetFactory(objectNumber, method.Mindex);
            return factory?.CreateEntity(objectNumber, method);
        }

        /// <summary>
        /// Gets a factory that can handle the specified combination (with caching)
        /// </summary>
        /// <param name="objectNumber">The DDN object number</param>
        /// <param name="methodIndex">The method index</param>
        /// <returns>An entity factory or null</returns>
        private IEntityFactory GetFactory(int objectNumber, int methodIndex)
        {
            var key = (objectNumber, methodIndex);
            
            // TryGetValue returns true for cached null entries too, so a known miss returns null
            // here without rescanning.
            if (_factoryCache.TryGetValue(key, out var cachedFactory))
            {
                return cachedFactory;
            }

            foreach (var factory in _factories)
            {
                if (factory.CanHandle(objectNumber, methodIndex))
                {
                    _factoryCache[key] = factory;
                    return factory;
                }
            }

            // Remembering the miss is why RegisterFactory must clear the cache: a new factory
            // could otherwise never be reached for a pair already seen.
            _factoryCache[key] = null;
            return null;
        }

        /// <summary>
        /// Registers a new factory
        /// </summary>
        /// <param name="factory">The factory to register</param>
        public void RegisterFactory(IEntityFactory factory)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            _factories.Add(factory);
            // Cached results, including misses, were computed against the old list and may now be
            // stale.
            _factoryCache.Clear();
        }

        /// <summary>
        /// Clears the factory cache
        /// </summary>
        public void ClearCache()
        {
            _factoryCache.Clear();
        }
    }
}
