/*
 * Wraps either a live device or an archived set of entities as a bindable view model that exposes
 * device readings, event counters, chart series and output channels. Every reading goes through
 * GetEntityValue, which reads from the archive collection when one is set and otherwise from the
 * live device layout. Charts and output channels are built only once, when EnsureChartsInitialized
 * is first called. In service mode on a live device, OEM name and model edits are written to the
 * device entities. The OEM password is fetched when the instance is built and written through a
 * command, which also stores the current name and model under the device handle; a later instance
 * built for the same handle reapplies them after a delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Prism.Commands;
using Prism.Mvvm;
using LiteDB;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.FullMode.Module.DdnProviders;
using Daltetia.FullMode.Module.Helpers;
using Daltetia.Session;
using MahApps.Metro.Controls.Dialogs;

namespace Daltetia.FullMode.Module.Models
{
    /// <summary>
    /// There are two construction paths. The public constructor sets _device and leaves
    /// _archiveEntities null with IsArchive false. The private constructor leaves _device null,
    /// sets _archiveEntities and sets IsArchive true. The edit, toggle and write members check
    /// these fields to refuse changes on archives.
    /// </summary>
    public sealed class DeviceInfo : BindableBase, IDisposable
    {
        /// <summary>
        /// Milliseconds the background task in ApplyPendingOemIdentity waits before it consumes and
        /// applies a stored identity.
        /// </summary>
        private const int OemIdentityApplyDelayMs = 2000;

        private readonly IDevice _device;
        /// <summary>
        /// Null for live devices. When it is non-null, GetEntityValue reads from it and not from
        /// the device layout.
        /// </summary>
        private readonly Collection<EntityBase> _archiveEntities;
        private string _deviceName;
        private string _modelName;

        private readonly ExportFactory<IBlobArrayToParameterArrayProvider> _blobParserFactory;
        private readonly ExportFactory<IGarsanixValueToDoubleConverter> _converterFactory;
        private readonly IChartTimeSeriesFactory _timeSeriesFactory;

        /// <summary>
        /// Set before any chart is built, so the building in EnsureChartsInitialized runs at most
        /// once per instance; nothing resets it.
        /// </summary>
        private bool _chartsInitialized = false;
        private string _editableOemName;
        private string _editableModelName;
        private string _editableOemPassword;
        /// <summary>
        /// Held only until the first password arrives or Dispose runs. Both places detach the
        /// handler and null the field, so the export is disposed once.
        /// </summary>
        private ExportLifetimeContext<IOemPasswordFetchProvider> _oemPasswordFetchExport;
        private readonly ExportFactory<IOemPasswordWriteProvider> _oemPasswordWriteFactory;
        private readonly DialogProvider _dialogProvider;
        /// <summary>
        /// Checked by the delayed pending-identity task, both before it consumes the stored
        /// identity and again inside the GUI callback.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Looked up once and shared by all instances; WriteModelNameToDevice uses it to set the
        /// banner's private value directly.
        /// </summary>
        private static readonly FieldInfo DevBannerValueField =
            typeof(DevBanner).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// The fields are assigned first because GetEntityValue needs _archiveEntities null and
        /// _device set before the editable name and model are seeded from entities. The password
        /// fetch starts next, and the pending identity check runs last.
        /// </summary>
        public DeviceInfo(IDevice device, ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory, ExportFactory<IGarsanixValueToDoubleConverter> converterFactory, IChartTimeSeriesFactory timeSeriesFactory, ExportFactory<IOemPasswordFetchProvider> oemPasswordFetchFactory, ExportFactory<IOemPasswordWriteProvider> oemPasswordWriteFactory, DialogProvider dialogProvider)
        {
            _device = device;
            _archiveEntities = null;
            _blobParserFactory = blobParserFactory;
            _converterFactory = converterFactory;
            _timeSeriesFactory = timeSeriesFactory;
            _oemPasswordWriteFactory = oemPasswordWriteFactory;
            _dialogProvider = dialogProvider;

            // A null, empty or whitespace OEM model name, such as "  ", becomes "Unspecified".
            string modelName = string.IsNullOrWhiteSpace(device.DeviceInfo.OemModelName) ? "Unspecified" : device.DeviceInfo.OemModelName;
            _modelName = modelName;
            // The layout's DeviceName entity wins when its value has non-blank text. When the
            // entity is null, the ?. gives null, IsNullOrWhiteSpace is true, and the DeviceInfo
            // name is used instead.
            _deviceName = string.IsNullOrWhiteSpace(device.Layout.DeviceName?.Value) ? device.DeviceInfo.DeviceName : device.Layout.DeviceName.Value;

            IsArchive = false;
            _editableOemName = GetEntityValue<DevConfigName, string>(e => e.Value, "");
            _editableModelName = GetEntityValue<DevBanner, string>(e => e.Value, "");
            _editableOemPassword = "";

            _oemPasswordFetchExport = oemPasswordFetchFactory.CreateExport();
            // The handler is attached before Fetch, so a result raised while Fetch is still
            // running still reaches OnOemPasswordReceived.
            _oemPasswordFetchExport.Value.PasswordReceived += OnOemPasswordReceived;
            _oemPasswordFetchExport.Value.Fetch(device.Connection);

            // Starts empty; EnsureChartsInitialized replaces it with the real channels.
            Outputs = new List<OutputChannelInfo>();
            ApplyPendingOemIdentity(device);
        }

        public IDevice Device => _device;

        public string ModelName => _modelName;

        public string DeviceName => _deviceName;

        public bool IsArchive { get; private set; }

        /// <summary>
        /// Read from the session on every get and not cached, so it follows the current service
        /// mode.
        /// </summary>
        public bool ShowPasswordModelFields => CurrentSessionConfiguration.IsServiceMode;

        // Chart series for device-level charts
        public SeriesCollection SupplyVoltageChartSeries { get; private set; }
        public SeriesCollection ThermalCapacityChartSeries { get; private set; }
        public SeriesCollection HeatsinkTempChartSeries { get; private set; }
        public SeriesCollection DspTempChartSeries { get; private set; }
        public SeriesCollection SupplyCurrentChartSeries { get; private set; }
        public SeriesCollection TransformerTempChartSeries { get; private set; }
        public SeriesCollection OutputPowerChartSeries { get; private set; }
        public string[] TimeAxisLabels { get; private set; }

        /// <summary>
        /// -1 means no device chart is expanded.
        /// </summary>
        private int _expandedDeviceChart = -1;
        public int ExpandedDeviceChart
        {
            get => _expandedDeviceChart;
            set => SetProperty(ref _expandedDeviceChart, value);
        }

        /// <summary>
        /// A new command is created on each get. Passing the index of the expanded chart collapses
        /// it to -1, and any other index expands that chart instead. For example, with 2 expanded,
        /// passing 2 gives -1 and passing 3 gives 3. A null parameter does nothing.
        /// </summary>
        public ICommand ToggleDeviceChartCommand => new DelegateCommand<int?>(chartIndex =>
        {
            if (chartIndex.HasValue)
            {
                ExpandedDeviceChart = ExpandedDeviceChart == chartIndex.Value ? -1 : chartIndex.Value;
            }
        });

        /// <summary>
        /// Flips the first DevSecure entity on a live device. It raises PanelSecure by hand because
        /// that getter reads the entity and has no notification of its own. CanExecute mirrors the
        /// guard, so archives cannot toggle.
        /// </summary>
        public ICommand ToggleSecureModeCommand => new DelegateCommand(() =>
        {
            if (IsArchive || _device == null)
                return;
            var secureEntity = _device.Layout.AllEntities.OfType<DevSecure>().FirstOrDefault();
            if (secureEntity != null)
            {
                secureEntity.Value = !secureEntity.Value;
                RaisePropertyChanged(nameof(PanelSecure));
            }
        }, () => !IsArchive && _device != null);

        /// <summary>
        /// The first call builds Outputs and all seven series from the archive or the live layout;
        /// every later call returns at once.
        /// </summary>
        public void EnsureChartsInitialized()
        {
            if (_chartsInitialized)
                return;

            _chartsInitialized = true;

            if (IsArchive)
            {
                // Archived devices: use archived entities for charts
                InitializeDeviceChartsFromArchive(_archiveEntities);
                Outputs = CreateOutputChannelsFromArchive(_archiveEntities);
            }
            else
            {
                // Live device: use device layout for charts
                Outputs = CreateOutputChannels();
                InitializeDeviceCharts();
            }

            // Raise property changed for all chart series
            RaisePropertyChanged(nameof(Outputs));
            RaisePropertyChanged(nameof(SupplyVoltageChartSeries));
            RaisePropertyChanged(nameof(ThermalCapacityChartSeries));
            RaisePropertyChanged(nameof(HeatsinkTempChartSeries));
            RaisePropertyChanged(nameof(DspTempChartSeries));
            RaisePropertyChanged(nameof(SupplyCurrentChartSeries));
            RaisePropertyChanged(nameof(TransformerTempChartSeries));
            RaisePropertyChanged(nameof(OutputPowerChartSeries));
            RaisePropertyChanged(nameof(TimeAxisLabels));
        }

        private void InitializeDeviceCharts()
        {
            // Points and axis labels both come from this one reversed list, so each label lines up
            // with the point that uses the same item's Index.
            var timeSeries = _timeSeriesFactory.Create().Reverse().ToList();
            TimeAxisLabels = ChartHelper.CreateTimeAxisLabels(timeSeries);

            // Device-level chart entities with appropriate GARSANIX ranges and display bounds
            // Supply Voltage: Display range 50-400V
            SupplyVoltageChartSeries = CreateChartSeries<SupplyLog>(
                "Supply Voltage", Color.FromRgb(30, 144, 255), 50, 400,
                50, 400, timeSeries);

            // Thermal Capacity: Display range 0-100%
            ThermalCapacityChartSeries = CreateChartSeries<TemperatureLog>(
                "Thermal Capacity", Color.FromRgb(218, 165, 32), 0, 20000,
                0, 100, timeSeries);

            // Heatsink Temperature: Display range 0-100°C
            HeatsinkTempChartSeries = CreateChartSeries<HeatsinkTemperatureLog>(
                "Heatsink Temp", Color.FromRgb(255, 140, 0), 0, 20000,
                0, 100, timeSeries);

            // DSP Temperature: Display range 0-100°C
            DspTempChartSeries = CreateChartSeries<DspTemperatureLog>(
                "DSP Temp", Color.FromRgb(255, 99, 71), 0, 20000,
                0, 100, timeSeries);

            // Supply Current: Display range 0-50A
            SupplyCurrentChartSeries = CreateChartSeries<SupplyCurrentLog>(
                "Supply Current", Color.FromRgb(50, 205, 50), 0, 10000,
                0, 50, timeSeries);

            // Transformer Temperature: Display range 0-150°C
            TransformerTempChartSeries = CreateChartSeries<PsuTemperatureLog>(
                "Transformer Temp", Color.FromRgb(255, 165, 0), 0, 30000,
                0, 150, timeSeries);

            // Output Power (9.8dB): Display range 200-20000W
            OutputPowerChartSeries = CreateChartSeries<PowerLog>(
                "Output Power", Color.FromRgb(65, 105, 225), 8000, 17908,
                200, 20000, timeSeries);
        }

        /// <summary>
        /// Builds a single line series. Every time slot starts as NaN, which draws as a gap, and
        /// the parser then fills the slots it decodes. A missing entity gives an empty collection
        /// with no series. A blob that is null, or two bytes or shorter, gives a series with every
        /// point NaN.
        /// </summary>
        private SeriesCollection CreateChartSeries<TEntity>(
            string title,
            Color color,
            int garsanixMin,
            int garsanixMax,
            double displayMin,
            double displayMax,
            List<ITimeSeriesItem> timeSeries)
            where TEntity : EntityBase
        {
            // Only the first entity of the type is charted.
            var entity = _device.Layout.AllEntities.OfType<TEntity>().FirstOrDefault();
            if (entity == null)
                return new SeriesCollection();

            // X is each time item's Index. Y starts as NaN, so any slot the parser never reaches
            // stays a gap.
            var values = new ChartValues<ObservablePoint>(
                timeSeries.Select(i => new ObservablePoint(Convert.ToDouble(i.Index), Double.NaN))
            );

            double displayRange = displayMax - displayMin;

            using (var parserExport = _blobParserFactory.CreateExport())
            using (var converterExport = _converterFactory.CreateExport())
            {
                // Each series creates its own converter export and sets the GARSANIX range on it,
                // so one series' range is not applied to another.
                converterExport.Value.GarsanixMin = garsanixMin;
                converterExport.Value.GarsanixMax = garsanixMax;

                // The value is read through dynamic because EntityBase exposes no typed value
                // here; "as byte[]" leaves blobArray null when the value is not a byte array.
                dynamic dynamicEntity = entity;
                byte[] blobArray = dynamicEntity.Value as byte[];
                if (blobArray != null && blobArray.Length > 2)
                {
                    try
                    {
                        // The parser gets a copy, so nothing it does to the array reaches the live
                        // entity's value.
                        var blobClone = blobArray.ToArray();
                        // The typeIndex callback ignores its input. The value and clear callbacks
                        // ignore any index past the last time slot, so a longer blob cannot grow
                        // the series.
                        parserExport.Value.Parse(blobClone, 128, converterExport.Value,
                            (typeIndex) => { },
                            (index, value) =>
                            {
                                if (index < values.Count)
                                {
                                    // The converter yields a fraction of the GARSANIX range, scaled
                                    // here onto the display range. For supply current, with GARSANIX
                                    // 0..10000 and display 0..50, a fraction of 0.4 gives 0 + 0.4
                                    // * 50 = 20.
                                    values[index].Y = displayMin + (value * displayRange);
                                }
                            },
                            (index) =>
                            {
                                // A slot the parser reports as having no value is set back to NaN
                                // and drawn as a gap.
                                if (index < values.Count)
                                {
                                    values[index].Y = Double.NaN;
                                }
                            }
                        );
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }

            // The fill is a clone of the stroke brush, so setting its opacity to 0.05 leaves the
            // stroke fully opaque.
            var strokeBrush = new SolidColorBrush(color);
            var fillBrush = strokeBrush.Clone();
            fillBrush.Opacity = 0.05;

            // A null PointGeometry hides point markers, and LineSmoothness 0 draws straight
            // segments between samples.
            var series = new LineSeries
            {
                Values = values,
                Stroke = strokeBrush,
                StrokeThickness = 2,
                Title = title,
                Fill = fillBrush,
                PointGeometry = null,
                LineSmoothness = 0
            };

            return new SeriesCollection { series };
        }

        /// <summary>
        /// The archive collection is used when set, and otherwise the live layout. When both are
        /// null, or no entity of the type exists, defaultValue is returned; for example, ConfigName
        /// gives "N/A" when there is no DevConfigName. Only the first entity of the type is read.
        /// </summary>
        private TValue GetEntityValue<TEntity, TValue>(Func<TEntity, TValue> valueSelector, TValue defaultValue = default(TValue))
            where TEntity : EntityBase
        {
            var entities = _archiveEntities ?? _device?.Layout.AllEntities;
            if (entities == null)
                return defaultValue;

            var entity = entities.OfType<TEntity>().FirstOrDefault();
            return entity != null ? valueSelector(entity) : defaultValue;
        }

        /// <summary>
        /// Like the overload above, but it picks the entity of the type whose ObjectNumber matches,
        /// for types that occur more than once.
        /// </summary>
        private TValue GetEntityValue<TEntity, TValue>(uint objectNumber, Func<TEntity, TValue> valueSelector, TValue defaultValue = default(TValue))
            where TEntity : EntityBase
        {
            var entities = _archiveEntities ?? _device?.Layout.AllEntities;
            if (entities == null)
                return defaultValue;

            var entity = entities.OfType<TEntity>().FirstOrDefault(e => e.ObjectNumber == objectNumber);
            return entity != null ? valueSelector(entity) : defaultValue;
        }

        // Hardware properties
        public int FirmwareVersion => GetEntityValue<DevVersion, int>(e => e.Value, 0);

        public string ConfigName => GetEntityValue<DevConfigName, string>(e => e.Value, "N/A");

        public string ModelNameGarsanix => GetEntityValue<DevBanner, string>(e => e.Value, "N/A");

        public int HardwareVersion => GetEntityValue<DevHardwareVersion, int>(e => e.Value, 0);

        public bool PanelSecure => GetEntityValue<DevSecure, bool>(e => e.Value, false);

        /// <summary>
        /// Nothing happens unless SetProperty reports a change. The new name is pushed to the first
        /// DevConfigName entity only in service mode on a live device; otherwise the edit stays in
        /// the field.
        /// </summary>
        public string EditableOemName
        {
            get => _editableOemName;
            set
            {
                if (SetProperty(ref _editableOemName, value))
                {
                    if (ShowPasswordModelFields && !IsArchive && _device != null)
                    {
                        var target = _device.Layout.AllEntities.OfType<DevConfigName>().FirstOrDefault();
                        if (target != null)
                            target.Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same gating as EditableOemName, but the model name goes to the banner through its
        /// outbound binding's Parse and not through the entity's value.
        /// </summary>
        public string EditableModelName
        {
            get => _editableModelName;
            set
            {
                if (SetProperty(ref _editableModelName, value))
                {
                    if (ShowPasswordModelFields && !IsArchive && _device != null)
                    {
                        var banner = _device.Layout.AllEntities.OfType<DevBanner>().FirstOrDefault();
                        if (banner != null)
                        {
                            // When the banner's outbound binding is not an
                            // OutboundBindingBinaryString, the ?. skips the write and the edit
                            // stays local.
                            var binding = banner.OutboundBinding as OutboundBindingBinaryString;
                            binding?.Parse(value, banner.ObjectNumber, banner.MethodNumber, banner.MethodDataType, banner.LayerNumber, _ => { });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Password edits stay local until WriteOemPasswordCommand writes them.
        /// </summary>
        public string EditableOemPassword
        {
            get => _editableOemPassword;
            set => SetProperty(ref _editableOemPassword, value);
        }

        /// <summary>
        /// The returned task is discarded, so the command returns while the confirmation dialog is
        /// still open.
        /// </summary>
        public ICommand WriteOemPasswordCommand => new DelegateCommand(
            () =>
            {
                if (ShowPasswordModelFields && !IsArchive && _device != null)
                {
                    _ = WriteOemPasswordAsync();
                }
            },
            () => ShowPasswordModelFields && !IsArchive && _device != null
        );

        /// <summary>
        /// Asks for confirmation, then stores the current name and model under the device handle
        /// before writing the password. The stored identity is therefore in place when the device
        /// is terminated, and a later instance for the same handle can reapply it.
        /// </summary>
        private async System.Threading.Tasks.Task WriteOemPasswordAsync()
        {
            var result = await _dialogProvider.ShowMessageAsync(
                "Confirm OEM Password Change",
                "Writing a new OEM password will disconnect the device so that re-authentication can occur.\n\n" +
                "Do you want to continue?",
                MessageDialogStyle.AffirmativeAndNegative);

            // Only a Negative result cancels; any other dialog result continues with the write.
            if (result == MessageDialogResult.Negative)
                return;

            // The current editable values are stored even when blank; ApplyPendingOemIdentity
            // later skips blank ones.
            PendingOemIdentityStore.Store(_device.DeviceInfo.DeviceHandle, _editableOemName, _editableModelName);

            using (var exportLifetimeContext = _oemPasswordWriteFactory.CreateExport())
            {
                var provider = exportLifetimeContext.Value;
                // A null password is written as an empty string. The write export is disposed as
                // soon as Write returns.
                provider.Write(_device.Connection, _editableOemPassword ?? "");
            }

            // Virtual devices are written to but not terminated.
            if (!(_device is IVirtualDevice))
            {
                _device.Terminate();
            }
        }

        /// <summary>
        /// Does nothing unless a pending identity exists for this handle. Otherwise a background
        /// task waits, consumes the identity, and on the GUI thread sets the editable fields,
        /// writes them to the device entities and raises change notifications. If the GUI invoke
        /// does not apply, the identity is stored again for a later attempt.
        /// </summary>
        private void ApplyPendingOemIdentity(IDevice device)
        {
            var deviceHandle = device.DeviceInfo.DeviceHandle;

            if (!PendingOemIdentityStore.HasPending(deviceHandle))
                return;

            Task.Run(async () =>
            {
                await Task.Delay(OemIdentityApplyDelayMs);

                // A dispose during the wait returns before TryConsume, so the stored identity
                // stays in the store.
                if (_isDisposed || _device == null)
                    return;

                // A null result means nothing is left to apply for this handle.
                var pending = PendingOemIdentityStore.TryConsume(deviceHandle);
                if (pending == null)
                    return;

                var applied = SafeGuiInvoker.TryInvoke(() =>
                {
                    // Checked again because the instance may be disposed between queueing this
                    // callback and running it.
                    if (_isDisposed || _device == null)
                        return;

                    // A blank stored name is skipped and the current editable name is kept; the
                    // same applies to the model name below.
                    if (!string.IsNullOrWhiteSpace(pending.OemName))
                    {
                        _editableOemName = pending.OemName;
                        WriteOemNameToDevice();
                        RaisePropertyChanged(nameof(EditableOemName));
                        // Both the editable property and the entity-backed read-only property are
                        // raised, because the write above changed what each returns.
                        RaisePropertyChanged(nameof(ConfigName));
                    }

                    if (!string.IsNullOrWhiteSpace(pending.ModelName))
                    {
                        _editableModelName = pending.ModelName;
                        WriteModelNameToDevice();
                        RaisePropertyChanged(nameof(EditableModelName));
                        RaisePropertyChanged(nameof(ModelNameGarsanix));
                    }
                }, true);

                // The consumed identity is put back so it is not lost when the GUI callback did
                // not run.
                if (!applied)
                {
                    PendingOemIdentityStore.Store(deviceHandle, pending.OemName, pending.ModelName);
                }
            });
        }

        /// <summary>
        /// Blank names are skipped. Single requires exactly one DevConfigName entity in the live
        /// layout and throws for none or several.
        /// </summary>
        private void WriteOemNameToDevice()
        {
            if (string.IsNullOrWhiteSpace(_editableOemName))
                return;

            var entity = _device.Layout.AllEntities.OfType<DevConfigName>().Single();
            entity.Value = _editableOemName;
        }

        /// <summary>
        /// Needs exactly one DevBanner entity, because Single throws otherwise. It returns quietly
        /// when the name is blank or the banner's outbound binding is not an
        /// OutboundBindingBinaryString.
        /// </summary>
        private void WriteModelNameToDevice()
        {
            if (string.IsNullOrWhiteSpace(_editableModelName))
                return;

            var entity = _device.Layout.AllEntities.OfType<DevBanner>().Single();
            var binding = entity.OutboundBinding as OutboundBindingBinaryString;
            if (binding == null)
                return;

            // The banner's own object, method, data type and layer numbers address the write; the
            // result callback ignores its argument.
            binding.Parse(_editableModelName, entity.ObjectNumber, entity.MethodNumber, entity.MethodDataType, entity.LayerNumber, _ => { });

            // The parse only updates the outbound binding, so the private backing field is set
            // directly to keep ModelNameGarsanix in step. This does nothing if the field is not found
            // by reflection.
            DevBannerValueField?.SetValue(entity, _editableModelName);
        }

        public int CrcArm => GetEntityValue<CrcArm, int>(e => e.Value, 0);

        public int CrcDsp => GetEntityValue<CrcDsp, int>(e => e.Value, 0);

        public int PanelFirmwareVersion => GetEntityValue<FrontPanelFirmwareVersion, int>(e => e.Value, 0);

        public int PowerCycles => GetEntityValue<PowerCyclesCounter, int>(e => e.Value, 0);

        // Supply events
        public byte[] SupplyVoltageLog => GetEntityValue<SupplyLog, byte[]>(e => e.Value, new byte[0]);

        public int HeatsinkOverTemperatureEvents => GetEntityValue<HeatsinkTemperatureCounter, int>(e => e.Value, 0);

        public double FanSpeed4 => GetEntityValue<FanSpeedAmp, double>(e => e.Value, 0.0);

        // Temperature events
        public byte[] ThermalCapacity => GetEntityValue<TemperatureLog, byte[]>(e => e.Value, new byte[0]);

        public double DspTemp => GetEntityValue<DspTemperature, double>(e => e.Value, 0.0);

        public int DspTempCount => GetEntityValue<DspTemperatureCounter, int>(e => e.Value, 0);

        public double HeatsinkTemp => GetEntityValue<HeatsinkTemperature, double>(e => e.Value, 0.0);

        public byte[] HeatsinkTemperature => GetEntityValue<HeatsinkTemperatureLog, byte[]>(e => e.Value, new byte[0]);

        public byte[] DspTemperature => GetEntityValue<DspTemperatureLog, byte[]>(e => e.Value, new byte[0]);

        public double FanDrive => GetEntityValue<FanDrivePercent, double>(e => e.Value, 0.0);

        // Fan events
        public int FanFastUnderspeeds4 => GetEntityValue<FanUnderspeedFastCounter, int>(e => e.Value, 0);

        public int FanSlowUnderspeeds4 => GetEntityValue<FanUnderspeedSlowCounter, int>(e => e.Value, 0);

        /// <summary>
        /// Reads the same HeatsinkTemperatureCounter entity as HeatsinkOverTemperatureEvents.
        /// </summary>
        public int TempCount => GetEntityValue<HeatsinkTemperatureCounter, int>(e => e.Value, 0);

        // State properties
        public int ElapsedMins => GetEntityValue<ElapsedMins, int>(e => e.Value, 0);

        public int ElapsedDays => GetEntityValue<ElapsedDays, int>(e => e.Value, 0);

        public byte[] SupplyCurrentLog => GetEntityValue<SupplyCurrentLog, byte[]>(e => e.Value, new byte[0]);

        public int BrownoutEvents => GetEntityValue<BrownOutCounter, int>(e => e.Value, 0);

        public int SupplyOverVoltageEvents => GetEntityValue<OvervoltageCounter, int>(e => e.Value, 0);

        public int StartupProtectionEvents => GetEntityValue<StartFailCounter, int>(e => e.Value, 0);

        public int PsuOverTemperatureEvents => GetEntityValue<PsuDangerTemperatureCounter, int>(e => e.Value, 0);

        // 9.8dB entities
        public double FanSpeed9 => GetEntityValue<PsuFanSpeed, double>(e => e.Value, 0.0);

        public double TxTemp => GetEntityValue<PsuTemperature, double>(e => e.Value, 0.0);

        public byte[] TransformerTemperature => GetEntityValue<PsuTemperatureLog, byte[]>(e => e.Value, new byte[0]);

        public byte[] OutputPower => GetEntityValue<PowerLog, byte[]>(e => e.Value, new byte[0]);

        public double HtMinus => GetEntityValue<HtRailVoltageMinus, double>(e => e.Value, 0.0);

        public double HtPlus => GetEntityValue<HtRailVoltagePlus, double>(e => e.Value, 0.0);

        public double SupplyCurrent => GetEntityValue<MainsSupplyCurrent, double>(e => e.Value, 0.0);

        public double SupplyVolts => GetEntityValue<SupplyVoltsPeak, double>(e => e.Value, 0.0);

        /// <summary>
        /// Reads the Power entity, as PowerValue does, so the two always match.
        /// </summary>
        public double SupplyCurrent9_8 => GetEntityValue<Power, double>(e => e.Value, 0.0);

        /// <summary>
        /// Reads the same BrownOutCounter entity as BrownoutEvents. TxTempCount and
        /// MainsOverVoltageCount below likewise share entities with PsuOverTemperatureEvents and
        /// SupplyOverVoltageEvents.
        /// </summary>
        public int Brownouts => GetEntityValue<BrownOutCounter, int>(e => e.Value, 0);

        public int FanFastUnderspeeds9 => GetEntityValue<PsuFanUnderspeedFastCounter, int>(e => e.Value, 0);

        public int FanSlowUnderspeeds9 => GetEntityValue<PsuFanUnderspeedSlowCounter, int>(e => e.Value, 0);

        public int HtUnderCount => GetEntityValue<HtUnderVoltageCounter, int>(e => e.Value, 0);

        public int HtOverDangerCount => GetEntityValue<HtOverDangerVoltageCounter, int>(e => e.Value, 0);

        public int TxTempCount => GetEntityValue<PsuDangerTemperatureCounter, int>(e => e.Value, 0);

        public int MainsOverVoltageCount => GetEntityValue<OvervoltageCounter, int>(e => e.Value, 0);

        public int OverPowerEvents => GetEntityValue<OverDangerPowerCounter, int>(e => e.Value, 0);

        public double PowerValue => GetEntityValue<Power, double>(e => e.Value, 0.0);

        // Output channels (for OutputDsp devices)
        public List<OutputChannelInfo> Outputs { get; private set; }

        /// <summary>
        /// Builds one channel per OutputDsp in the layout's order. Each channel gets the same
        /// parser, converter and time-series factories as the device charts.
        /// </summary>
        private List<OutputChannelInfo> CreateOutputChannels()
        {
            // Create output channels from OutputDsps
            var outputChannels = new List<OutputChannelInfo>();
            foreach (var outputDsp in _device.Layout.OutputDsps)
            {
                outputChannels.Add(new OutputChannelInfo(outputDsp, _blobParserFactory, _converterFactory, _timeSeriesFactory));
            }
            return outputChannels;
        }

        /// <summary>
        /// The given file name replaces the device name read from the archive. The private
        /// constructor starts no password fetch and applies no pending identity.
        /// </summary>
        public static DeviceInfo FromArchive(IArchiveProvider archiveProvider, string fileName, ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory, ExportFactory<IGarsanixValueToDoubleConverter> converterFactory, IChartTimeSeriesFactory timeSeriesFactory, ExportFactory<IDataContractSerializerEntityTypesProvider> entityTypesProviderFactory)
        {
            var fetchedState = FetchDeviceStateFromArchive(archiveProvider, entityTypesProviderFactory);
            fetchedState.DeviceName = fileName;

            return new DeviceInfo(fetchedState, blobParserFactory, converterFactory, timeSeriesFactory);
        }

        /// <summary>
        /// Reads the DDN file, converts it to entities and wraps them as an archive device whose
        /// model name comes from the file data.
        /// </summary>
        public static DeviceInfo FromDdn(string filePath, string fileName, ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory, ExportFactory<IGarsanixValueToDoubleConverter> converterFactory, IChartTimeSeriesFactory timeSeriesFactory)
        {
            var reader = new DdnFileReader();
            var ddnData = reader.Read(filePath);

            var converter = new DdnToEntityConverter();
            var entities = converter.Convert(ddnData);

            var archiveState = new ArchiveDeviceState
            {
                DeviceName = fileName,
                OemModelName = ddnData.GetModelName(),
                AllEntities = entities
            };

            return new DeviceInfo(archiveState, blobParserFactory, converterFactory, timeSeriesFactory);
        }

        /// <summary>
        /// Reaches the provider's "DB" property by reflection, public or not, and needs it to be an
        /// ILiteDatabase. It then downloads the "EntireDeviceState" file from LiteDB file storage
        /// into memory and deserializes it as the DeviceState type loaded by its assembly-qualified
        /// name. A missing property, a null database or an unloadable type each throw
        /// InvalidOperationException.
        /// </summary>
        private static ArchiveDeviceState FetchDeviceStateFromArchive(IArchiveProvider archiveProvider, ExportFactory<IDataContractSerializerEntityTypesProvider> entityTypesProviderFactory)
        {
            var providerType = archiveProvider.GetType();
            var dbProperty = providerType.GetProperty("DB", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (dbProperty == null)
                throw new InvalidOperationException("Cannot access DB property on archive provider");

            var db = dbProperty.GetValue(archiveProvider) as ILiteDatabase;
            if (db == null)
                throw new InvalidOperationException("DB is null");

            using (var entityTypesExport = entityTypesProviderFactory.CreateExport())
            {
                var knownTypes = new HashSet<Type>(entityTypesExport.Value.Create());

                dynamic entireDeviceState;
                using (var stream = new MemoryStream())
                {
                    db.FileStorage.Download("EntireDeviceState", stream);
                    // The download leaves the stream at its end, so it is rewound before
                    // ReadObject reads from the start.
                    stream.Position = 0;

                    var deviceStateType = Type.GetType("Daltetia.IO.File.Providers.DeviceState, Daltetia.IO.File.Providers");
                    if (deviceStateType == null)
                        throw new InvalidOperationException("Cannot load DeviceState type");

                    // The arguments are known types from the provider, no limit on graph size,
                    // extension data kept, and object references preserved, so shared references
                    // in the serialized graph come back as shared instances.
                    var serializer = new DataContractSerializer(deviceStateType, knownTypes, int.MaxValue, false, true, null);
                    entireDeviceState = serializer.ReadObject(stream);
                }

                dynamic deviceInfoDynamic = entireDeviceState.DeviceInfo;
                // When the cast fails, deviceInfo is null and the names fall back to "Unknown" and
                // "Unknown Model".
                IDeviceInfo deviceInfo = deviceInfoDynamic as IDeviceInfo;

                return new ArchiveDeviceState
                {
                    DeviceName = deviceInfo?.DeviceName ?? "Unknown",
                    OemModelName = deviceInfo?.OemModelName ?? "Unknown Model",
                    AllEntities = entireDeviceState.AllEntities as Collection<EntityBase>
                };
            }
        }

        /// <summary>
        /// The archive constructor sets only what reading and charting need. Because _device is
        /// null and IsArchive is true, the edit setters and the toggle and write commands do
        /// nothing on archives.
        /// </summary>
        private DeviceInfo(ArchiveDeviceState deviceState, ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory, ExportFactory<IGarsanixValueToDoubleConverter> converterFactory, IChartTimeSeriesFactory timeSeriesFactory)
        {
            _device = null;
            _archiveEntities = deviceState.AllEntities;

            _blobParserFactory = blobParserFactory;
            _converterFactory = converterFactory;
            _timeSeriesFactory = timeSeriesFactory;

            // Only null falls back here; an empty or blank name is kept as it is.
            _modelName = deviceState.OemModelName ?? "Archived Device";
            _deviceName = deviceState.DeviceName ?? "From File";

            IsArchive = true;

            _editableOemName = GetEntityValue<DevConfigName, string>(e => e.Value, "");
            _editableModelName = GetEntityValue<DevBanner, string>(e => e.Value, "");
            _editableOemPassword = "";

            Outputs = new List<OutputChannelInfo>();
        }

        /// <summary>
        /// Each AmpCurrentLog, sorted by ObjectNumber, becomes a channel numbered from 1, paired
        /// with the object number one higher as its voltage log. For example, logs at 40 and 50
        /// give channel 1 with 40 and 41, and channel 2 with 50 and 51. A null collection gives no
        /// channels.
        /// </summary>
        private List<OutputChannelInfo> CreateOutputChannelsFromArchive(Collection<EntityBase> entities)
        {
            var outputChannels = new List<OutputChannelInfo>();

            var ampCurrentLogs = (entities ?? Enumerable.Empty<EntityBase>()).OfType<AmpCurrentLog>()
                .OrderBy(e => e.ObjectNumber)
                .ToList();

            int channelIndex = 1;
            foreach (var ampCurrentLog in ampCurrentLogs)
            {
                var currentLogObjectNumber = ampCurrentLog.ObjectNumber;
                var voltageLogObjectNumber = currentLogObjectNumber + 1;

                outputChannels.Add(OutputChannelInfo.FromArchive(
                    channelIndex++,
                    currentLogObjectNumber,
                    voltageLogObjectNumber,
                    entities,
                    _blobParserFactory,
                    _converterFactory,
                    _timeSeriesFactory));
            }

            return outputChannels;
        }

        /// <summary>
        /// For a null collection, all seven series are set to empty collections and TimeAxisLabels
        /// stays unset.
        /// </summary>
        private void InitializeDeviceChartsFromArchive(Collection<EntityBase> entities)
        {
            if (entities == null)
            {
                SupplyVoltageChartSeries = new SeriesCollection();
                ThermalCapacityChartSeries = new SeriesCollection();
                HeatsinkTempChartSeries = new SeriesCollection();
                DspTempChartSeries = new SeriesCollection();
                SupplyCurrentChartSeries = new SeriesCollection();
                TransformerTempChartSeries = new SeriesCollection();
                OutputPowerChartSeries = new SeriesCollection();
                return;
            }

            InitializeDeviceChartsFromArchiveInternal(entities);
        }

        /// <summary>
        /// Uses the same titles, colours, GARSANIX ranges and display ranges as
        /// InitializeDeviceCharts, so live and archived charts scale identically.
        /// </summary>
        private void InitializeDeviceChartsFromArchiveInternal(Collection<EntityBase> entities)
        {
            var timeSeries = _timeSeriesFactory.Create().Reverse().ToList();
            TimeAxisLabels = ChartHelper.CreateTimeAxisLabels(timeSeries);

            SupplyVoltageChartSeries = CreateChartSeriesFromArchive<SupplyLog>(
                entities, "Supply Voltage", Color.FromRgb(30, 144, 255), 50, 400,
                50, 400, timeSeries);

            ThermalCapacityChartSeries = CreateChartSeriesFromArchive<TemperatureLog>(
                entities, "Thermal Capacity", Color.FromRgb(218, 165, 32), 0, 20000,
                0, 100, timeSeries);

            HeatsinkTempChartSeries = CreateChartSeriesFromArchive<HeatsinkTemperatureLog>(
                entities, "Heatsink Temp", Color.FromRgb(255, 140, 0), 0, 20000,
                0, 100, timeSeries);

            DspTempChartSeries = CreateChartSeriesFromArchive<DspTemperatureLog>(
                entities, "DSP Temp", Color.FromRgb(255, 99, 71), 0, 20000,
                0, 100, timeSeries);

            SupplyCurrentChartSeries = CreateChartSeriesFromArchive<SupplyCurrentLog>(
                entities, "Supply Current", Color.FromRgb(50, 205, 50), 0, 10000,
                0, 50, timeSeries);

            TransformerTempChartSeries = CreateChartSeriesFromArchive<PsuTemperatureLog>(
                entities, "Transformer Temp", Color.FromRgb(255, 165, 0), 0, 30000,
                0, 150, timeSeries);

            OutputPowerChartSeries = CreateChartSeriesFromArchive<PowerLog>(
                entities, "Output Power", Color.FromRgb(65, 105, 225), 8000, 17908,
                200, 20000, timeSeries);
        }

        /// <summary>
        /// Works like CreateChartSeries, but it searches the given collection and passes the blob
        /// to the parser directly, without a copy.
        /// </summary>
        private SeriesCollection CreateChartSeriesFromArchive<TEntity>(
            Collection<EntityBase> entities,
            string title,
            Color color,
            int garsanixMin,
            int garsanixMax,
            double displayMin,
            double displayMax,
            List<ITimeSeriesItem> timeSeries)
            where TEntity : EntityBase
        {
            var entity = entities.OfType<TEntity>().FirstOrDefault();
            if (entity == null)
                return new SeriesCollection();

            var values = new ChartValues<ObservablePoint>(
                timeSeries.Select(i => new ObservablePoint(Convert.ToDouble(i.Index), Double.NaN))
            );

            double displayRange = displayMax - displayMin;

            using (var parserExport = _blobParserFactory.CreateExport())
            using (var converterExport = _converterFactory.CreateExport())
            {
                converterExport.Value.GarsanixMin = garsanixMin;
                converterExport.Value.GarsanixMax = garsanixMax;

                dynamic dynamicEntity = entity;
                byte[] blobArray = dynamicEntity.Value as byte[];

                if (blobArray != null && blobArray.Length > 2)
                {
                    try
                    {
                        parserExport.Value.Parse(blobArray, 128, converterExport.Value,
                            (typeIndex) => { },
                            (index, value) =>
                            {
                                if (index < values.Count)
                                {
                                    values[index].Y = displayMin + (value * displayRange);
                                }
                            },
                            (index) =>
                            {
                                if (index < values.Count)
                                {
                                    values[index].Y = Double.NaN;
                                }
                            }
                        );
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }

            var strokeBrush = new SolidColorBrush(color);
            var fillBrush = strokeBrush.Clone();
            fillBrush.Opacity = 0.05;

            var series = new LineSeries
            {
                Values = values,
                Stroke = strokeBrush,
                StrokeThickness = 2,
                Title = title,
                Fill = fillBrush,
                PointGeometry = null,
                LineSmoothness = 0
            };

            return new SeriesCollection { series };
        }

        /// <summary>
        /// Stores the trimmed password, or an empty string for null, and raises its change through
        /// SafeGuiInvoker. The fetch is one-shot: the field is copied and nulled first, then the
        /// handler is detached and the export disposed, so Dispose will not do it again.
        /// </summary>
        private void OnOemPasswordReceived(object sender, OemPasswordReceivedEventArgs e)
        {
            _editableOemPassword = e.Password?.Trim() ?? "";

            SafeGuiInvoker.TryInvoke(() =>
            {
                RaisePropertyChanged(nameof(EditableOemPassword));
            }, true);

            var exportLifetimeContext = _oemPasswordFetchExport;
            _oemPasswordFetchExport = null;
            if (exportLifetimeContext != null)
            {
                exportLifetimeContext.Value.PasswordReceived -= OnOemPasswordReceived;
                exportLifetimeContext.Dispose();
            }
        }

        /// <summary>
        /// A second call returns at once. A fetch still waiting for its password is detached and
        /// disposed. Setting _isDisposed stops any pending-identity task that has not yet applied.
        /// The device itself is left untouched.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            if (_oemPasswordFetchExport != null)
            {
                _oemPasswordFetchExport.Value.PasswordReceived -= OnOemPasswordReceived;
                _oemPasswordFetchExport.Dispose();
                _oemPasswordFetchExport = null;
            }

            _isDisposed = true;
        }

    }
}
