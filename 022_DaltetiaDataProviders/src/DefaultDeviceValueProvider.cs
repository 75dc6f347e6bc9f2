using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// Shared policy gives one instance per container, so every importer sees the same lazily built
    /// model.
    /// </summary>
    [Export(typeof(IDefaultDeviceValueProvider)),
    PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DefaultDeviceValueProvider : IDefaultDeviceValueProvider
    {
        [Import]
        private ExportFactory<IDeviceModelFactory> _deviceModelFactory;
        [Import]
        private ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;
        /// <summary>
        /// Returns all entities of type T. 
        /// </summary>
        /// <typeparam name="T">The type of the entities</typeparam>
        /// <returns>The matching entities</returns>
        public IEnumerable<T> GetGarsanixTypeCollection<T>()
        {
            // Builds the model on the first call only; later calls reuse the stored model.
            if (_deviceModel48MF == null)
            {
                InitialiseDeviceValues();

            }
            return _deviceModel48MF.AllEntities.OfType<T>();
        }
        /// <summary>
        /// Returns the first entity of type T. 
        /// </summary>
        /// <typeparam name="T">The type of the entity</typeparam>
        /// <returns>The requested entity</returns>
        /// <exception cref="InvalidOperationException">If no entity of type T exists</exception>
        public T GetFirst<T>()
        {
            if (_deviceModel48MF == null)
            {
                InitialiseDeviceValues();
            }
            return _deviceModel48MF.AllEntities.OfType<T>().First();
        }
        private void InitialiseDeviceValues()
        {
            // Both exports are disposed once the model is filled; only the model is kept.
            using (ExportLifetimeContext<IDeviceModelFactory> modelFactoryExport = _deviceModelFactory.CreateExport())
            using (var initExport = _initializerProvider.CreateExport())
            {
                IDeviceModelFactory deviceModelFactory = modelFactoryExport.Value;
                IInitialiseDeviceEntityProvider initializerProvider = initExport.Value;
                var type = 3544;
                var device = 2;
                var loadForRuntime = true;
                _deviceModel48MF = deviceModelFactory.Create(type, device, loadForRuntime);
                // Must follow Create, since it fills the entities of the model just built. Passing
                // the same type and device keeps both steps matched.
                initializerProvider.Parse(type, device, _deviceModel48MF.AllEntities);
            }
        }
        private IDeviceModelLayout _deviceModel48MF;
    }
}
