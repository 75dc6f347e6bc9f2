/*
 * Hands a device's preset entities to a refresh provider and blocks until it reports completion or
 * timeout, or until 10 seconds pass. Execute collects those entities from the layout and throws if
 * there are none. Otherwise it creates a refresh export kept until Dispose, wires its Completed
 * and TimedOut events to a ManualResetEvent and calls Fill. Callers create one per use and dispose
 * it afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Daltetia.Data;

namespace Daltetia.IO.File.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FillPresetEntitiesProvider : IDisposable
    {
        private readonly ExportFactory<IDevNameToValidStringConverter>
            _devNamConvertersFactory;

        private readonly ExportFactory<IRefreshEntitiesProvider> _refreshProviderFactory;
        private bool _disposed;
        private ManualResetEvent _mru;
        private ExportLifetimeContext<IRefreshEntitiesProvider> _export;

        [ImportingConstructor]
        public FillPresetEntitiesProvider(
            ExportFactory<IRefreshEntitiesProvider> refreshProviderFactory,
            [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
            ExportFactory<IDevNameToValidStringConverter> devNamConvertersFactory)
        {
            _refreshProviderFactory = refreshProviderFactory;
            _devNamConvertersFactory = devNamConvertersFactory;
        }

        public void Execute(IDevice device)
        {
            var entities = new List<EntityBase>();
            entities.AddRange(device.Layout.AllEntities.OfType<ProgData>());
            entities.AddRange(device.Layout.AllEntities.OfType<ProgFlags>());
            entities.AddRange(device.Layout.AllEntities.OfType<ProgName>());
            entities.AddRange(
                device.Layout.AllEntities.OfType<PresetComponentNameIndex>());

            // With no ProgData, ProgFlags, ProgName or PresetComponentNameIndex entities there is
            // nothing to fill; Data gets model number, converted device name and OEM model name.
            if (!entities.Any())
            {
                var ex = new InvalidOperationException(
                    "no preset entities found on device");
                ex.Data.Add("Model No", device.DeviceInfo.ModelNo);
                var devNamConvertersContext = _devNamConvertersFactory.CreateExport();
                ex.Data.Add("Device Name",
                            devNamConvertersContext.Value.Parse(device.Layout.DeviceName));
                devNamConvertersContext.Dispose();
                ex.Data.Add("OEM Model Name", device.DeviceInfo.OemModelName);
                throw ex;
            }

            _export = _refreshProviderFactory.CreateExport();

            _mru = new ManualResetEvent(false);
            // Handlers capture this local instead of the field, which is nulled after the wait; an
            // event raised after the handle is disposed is ignored.
            var mru = _mru;

            _export.Value.Completed += (s, e) => { try { mru.Set(); } catch (ObjectDisposedException) { } };

            _export.Value.TimedOut += (s, e) => { try { mru.Set(); } catch (ObjectDisposedException) { } };

            _export.Value.Fill(entities);

            // Execute returns normally whether a signal arrived or the 10 seconds ran out; a
            // signal raised during Fill leaves the manual-reset handle set, so the wait returns at
            // once.
            _mru.WaitOne(new TimeSpan(0, 0, 10));
            _mru.Dispose();
            // Clearing the field keeps Dispose from disposing the handle a second time.
            _mru = null;
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Disposing the export releases the refresh provider created in Execute.
                    _export?.Dispose();
                    _mru?.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
