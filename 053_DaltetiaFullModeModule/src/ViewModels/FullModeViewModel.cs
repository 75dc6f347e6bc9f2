/*
 * Builds and holds the list of DeviceInfo entries shown on the full-mode screen. Refresh rebuilds
 * the live entries from the physical and virtual supervisors and then recomputes HealthSummary,
 * while OpenFile adds an entry read from a .ddn file or from an archive. Every entry goes through
 * AddDevice, which prepares its charts first. The export factories and chart series factory taken
 * by the constructor are handed on to each DeviceInfo, and failures to open a file are published
 * on the event aggregator instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.FullMode.Module.Models;
using Daltetia.FullMode.Module.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;

namespace Daltetia.FullMode.Module.ViewModels
{
    /// <summary>
    /// The full-mode service screen: the attached devices, and devices opened from .ddn or .gof
    /// files, each as a <see cref="DeviceInfo"/>, with the health summary over the live ones and
    /// the recent log entries.
    /// </summary>
    [Export(typeof(FullModeViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class FullModeViewModel : BindableBase
    {
        private readonly IAttachedDeviceSupervisors _supervisors;
        /// <summary>
        /// The password providers and dialog provider reach only entries built by Refresh; the
        /// entity type factory reaches only entries built from archives.
        /// </summary>
        private readonly ExportFactory<IBlobArrayToParameterArrayProvider> _blobParserFactory;
        private readonly ExportFactory<IGarsanixValueToDoubleConverter> _converterFactory;
        private readonly IChartTimeSeriesFactory _timeSeriesFactory;
        private readonly ExportFactory<IOemPasswordFetchProvider> _oemPasswordFetchFactory;
        private readonly ExportFactory<IOemPasswordWriteProvider> _oemPasswordWriteFactory;
        private readonly DialogProvider _dialogProvider;
        private readonly ExportFactory<IArchiveFactoryProvider> _archiveFactory;
        private readonly ExportFactory<IDataContractSerializerEntityTypesProvider> _entityTypesProviderFactory;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The converter factory is imported under the "bar.level.converter" contract;
        /// diagnosticsService is only exposed as Diagnostics.
        /// </summary>
        [ImportingConstructor]
        public FullModeViewModel(IAttachedDeviceSupervisors supervisors,
                                 ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory,
                                 [Import("bar.level.converter")] ExportFactory<IGarsanixValueToDoubleConverter> converterFactory,
                                 IChartTimeSeriesFactory timeSeriesFactory,
                                 ExportFactory<IOemPasswordFetchProvider> oemPasswordFetchFactory,
                                 ExportFactory<IOemPasswordWriteProvider> oemPasswordWriteFactory,
                                 DialogProvider dialogProvider,
                                 ExportFactory<IArchiveFactoryProvider> archiveFactory,
                                 ExportFactory<IDataContractSerializerEntityTypesProvider> entityTypesProviderFactory,
                                 IDiagnosticsService diagnosticsService,
                                 IEventAggregator eventAggregator)
        {
            _supervisors = supervisors;
            _blobParserFactory = blobParserFactory;
            _converterFactory = converterFactory;
            _timeSeriesFactory = timeSeriesFactory;
            _oemPasswordFetchFactory = oemPasswordFetchFactory;
            _oemPasswordWriteFactory = oemPasswordWriteFactory;
            _dialogProvider = dialogProvider;
            _archiveFactory = archiveFactory;
            _entityTypesProviderFactory = entityTypesProviderFactory;
            _eventAggregator = eventAggregator;
            Diagnostics = diagnosticsService;

            RefreshCommand = new DelegateCommand(Refresh);
            OpenFileCommand = new DelegateCommand<string>(OpenFile);
        }

        public ObservableCollection<DeviceInfo> Devices { get; } = new ObservableCollection<DeviceInfo>();

        public DeviceHealthSummary HealthSummary { get; } = new DeviceHealthSummary();

        public IDiagnosticsService Diagnostics { get; }

        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Opens a .ddn file, or a .gof device archive, given its path; with no path a file dialog
        /// asks for one.
        /// </summary>
        public ICommand OpenFileCommand { get; }

        /// <summary>
        /// Lists the devices the physical and virtual supervisors hold now. Devices opened from
        /// files stay in the list.
        /// </summary>
        public void Refresh()
        {
            // ToList takes a snapshot first, since removing from Devices while enumerating it
            // would throw; each removed entry is disposed after it leaves the collection.
            foreach (var stale in Devices.Where(d => !d.IsArchive).ToList())
            {
                Devices.Remove(stale);
                stale.Dispose();
            }

            // A missing supervisor adds nothing, physical devices come before virtual ones, and
            // devices without a Layout are left out.
            var attached = (_supervisors.Physical?.DevicesCopy ?? new List<IDevice>())
                .Concat(_supervisors.Virtual?.DevicesCopy ?? new List<IDevice>())
                .Where(d => d.Layout != null);

            foreach (var device in attached)
            {
                AddDevice(new DeviceInfo(device, _blobParserFactory, _converterFactory, _timeSeriesFactory,
                                         _oemPasswordFetchFactory, _oemPasswordWriteFactory, _dialogProvider));
            }

            // Runs after the rebuild and is given the whole Devices list, entries opened from
            // files included.
            HealthSummary.UpdateFromDevices(Devices);
        }

        private void OpenFile(string filePath)
        {
            // A null or empty path asks the user; cancelling the dialog gives null and ends here
            // with nothing added.
            if (string.IsNullOrEmpty(filePath))
                filePath = AskForFile();
            if (filePath == null)
                return;

            var fileName = Path.GetFileName(filePath);
            try
            {
                // The extension test ignores case, so Unit.DDN takes this branch; any other
                // extension, not only .gof, is tried as an archive.
                if (string.Equals(Path.GetExtension(filePath), ".ddn", StringComparison.OrdinalIgnoreCase))
                {
                    AddDevice(DeviceInfo.FromDdn(filePath, fileName, _blobParserFactory, _converterFactory, _timeSeriesFactory));
                    return;
                }

                // The archive and its export are disposed as soon as FromArchive returns, so the
                // entry is built while the archive is open.
                using (var archiveFactory = _archiveFactory.CreateExport())
                using (var archive = archiveFactory.Value.Create(filePath, fileName))
                {
                    AddDevice(DeviceInfo.FromArchive(archive, fileName, _blobParserFactory, _converterFactory,
                                                     _timeSeriesFactory, _entityTypesProviderFactory));
                }
            }
            catch (Exception exception)
            {
                // Any failure of either branch ends here: it is published as an error titled with
                // the file name and carrying the full exception text, and nothing is added.
                _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation
                {
                    Title = $"Unable to open {fileName}",
                    Details = exception.ToString()
                });
            }
        }

        private static string AskForFile()
        {
            // Dialog results other than true, such as cancel, come back as null.
            var dialog = new OpenFileDialog { Filter = "Device files (*.ddn, *.gof)|*.ddn;*.gof" };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void AddDevice(DeviceInfo deviceInfo)
        {
            // Charts are initialised before the entry joins Devices, so the collection change is
            // raised only for a prepared entry.
            deviceInfo.EnsureChartsInitialized();
            Devices.Add(deviceInfo);
        }
    }
}
