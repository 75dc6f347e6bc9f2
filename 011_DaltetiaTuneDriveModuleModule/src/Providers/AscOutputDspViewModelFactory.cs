/*
 * Builds the ASC output channel strip view model from one output DSP model. It picks the channel's
 * label, mute, gain, delay, polarity and hide entities from the model's values, and the limiter
 * states from the model's limiter values. Gain and delay are wrapped in dial cursors and filter
 * policies, and the gain also gets ticks. It then adds thermal and excursion protection observers
 * and EQ and crossover thumbnails, and passes everything to AscOutputDspViewModel. The per-use
 * helper factories are leased only while Create runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Thumbnails;
using Daltetia.TuneDriveModule.Module.Events;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
	/// <summary>
	/// Provides instances of OutputDspChannelViewModelBase for ASC models.
	/// </summary>
	// ASC_5124 … ASC_CX_14125 are not declared in SupportedModelTypes; the declared Asc-architecture
	// models stand in for them.
	[ExportDeviceFeature(typeof(IOutputDspViewModelFactory), 1, int.MaxValue, 0, DanteSupport.DanteCardInstalled,
		SupportedModelTypes.Asc48, SupportedModelTypes.MAAsc48MII, SupportedModelTypes.Asc48MII,
		SupportedModelTypes.NSC24, SupportedModelTypes.NSC46, SupportedModelTypes.NSC48)]
	internal sealed class AscOutputDspViewModelFactory : IOutputDspViewModelFactory
	{
		readonly ISmoothedMetersProvider _smoothMetersFac;
		readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
		readonly ExportFactory<QuantizedDecibelTicksProvider> _quantizedDecibelTicksFactory;
		readonly IEventAggregator _eva;
		readonly IOutputEqThumbnailCurveFactory _eqThumbFactory;
		readonly IOutputXOverThumbnailCurveFactory _xoverThumbnailFactory;
		readonly ExportFactory<IProtectionMeterObserversFactory> _protectionMeterObserversFactory;
		

		[ImportingConstructor]
		public AscOutputDspViewModelFactory(IEventAggregator eva, ISmoothedMetersProvider smoothMetersFac,
			ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
			ExportFactory<QuantizedDecibelTicksProvider> quantizedDecibelTicksFactory,
			IOutputEqThumbnailCurveFactory thumbFactory,
			IOutputXOverThumbnailCurveFactory xoverThumbnailFactory,
			ExportFactory<IProtectionMeterObserversFactory> protectionMeterObserversFactory)
		{
			_eva = eva;
			_smoothMetersFac = smoothMetersFac;
			_filterPolicyFactory = filterPolicyFactory;
			_quantizedDecibelTicksFactory = quantizedDecibelTicksFactory;
			_eqThumbFactory = thumbFactory;
			_xoverThumbnailFactory = xoverThumbnailFactory;
			_protectionMeterObserversFactory = protectionMeterObserversFactory;
		}

		public OutputDspChannelViewModelBase Create(IOutputDspModel model, string oemId)
		{
			// range wraps model.Values once and serves the typed lookups that follow; limiter
			// entities live in a separate collection, so they get their own picker below.
			var range = new EntityPickerProvider(model.Values);
			var polarity = range.FetchOne<OutputPolarity>();
			var polarityHide = range.FetchOne<OutputHidePolarity>();
			var label = range.FetchOne<InfoBandName>();
			var mute = range.FetchOne<OutputMute>();
			var gain = range.FetchOne<OutputGain>();
			var gainMeter = _smoothMetersFac.FetchGainMeter(model);
			// Unlike its neighbours, the gain-hide entity is taken with LINQ First, which throws
			// InvalidOperationException when Values holds no OutputHideGain.
			var gainHide = model.Values.OfType<OutputHideGain>().First();
			var delayTime = range.FetchOne<OutputDelayTime>();
			var hideDelay = range.FetchOne<OutputHideDelay>();

			var limiterRanger = new EntityPickerProvider(model.LimiterValues);
			var thermalState = limiterRanger.FetchOne<LimitThermalGainReduction>();
			var excursionState = limiterRanger.FetchOne<LimitExcursionGainReduction>();

			using (var factLease = _filterPolicyFactory.CreateExport())
			using (var protectMeterFactLease = _protectionMeterObserversFactory.CreateExport())
			{
				// The device is cast to Daltetia.IO.IDevice to read its architecture, and a device
				// of another type makes the cast throw InvalidCastException; thermal and excursion
				// observers are built from that same architecture.
				var thermalThresholdObserver = protectMeterFactLease.Value.Create(thermalState, ((Daltetia.IO.IDevice)model.Device).DeviceInfo.Architecture);
				var excursionThresholdObserver = protectMeterFactLease.Value.Create(excursionState, ((Daltetia.IO.IDevice)model.Device).DeviceInfo.Architecture);
				var gainFilterPolicy = factLease.Value.Create(gain.QuantisedValues);
				var delayFilterPolicy = factLease.Value.Create(delayTime.QuantisedValues);

				// The cursor reads and writes gain.Value through these lambdas, so moving the dial
				// changes the entity itself; Situate is called before the provider reaches the
				// view model, and the delay cursor follows the same pattern.
				var gainDecibelProvider = new DoubleDialCursorProvider(gain.QuantisedValues, () => gain.Value, v => gain.Value = v);
				gainDecibelProvider.Situate();
				var delayDecibelProvider = new DoubleDialCursorProvider(delayTime.QuantisedValues, () => delayTime.Value, v => delayTime.Value = v);
				delayDecibelProvider.Situate();

				// Single requires exactly one Muteall among the parent's uncategorized entities;
				// none or several throws InvalidOperationException.
				var muteAll = model.Parent.UncategorizedEntities.OfType<Muteall>()?.Single();

				var eqThumbnailResult = _eqThumbFactory.Create(model);
				var eqThumbnailVm = new OutputChannelEqThumbnailCurveViewModel(eqThumbnailResult);
				
				var xOverThumbnailResult = _xoverThumbnailFactory.Create(model);
				var xOverThumbnailVm = new OutputChannelXoverThumbnailCurveViewModel(xOverThumbnailResult);

				using (var ticksProvider = _quantizedDecibelTicksFactory.CreateExport())
				{
					// Ticks are built from the gain's quantised values narrowed to
					// IQuantisedDoubleValue, inside SafeGuiInvoker.Invoke while the ticks lease is
					// open.
					var gainTicks =
						SafeGuiInvoker.Invoke(() => ticksProvider.Value.Create(gain.QuantisedValues.OfType<IQuantisedDoubleValue>(), 6));


					// Each command captures this model, so invoking it publishes the channel this
					// strip was built for on the show-EQ, show-crossover or show-logs event.
					var vm = new AscOutputDspViewModel(model,
						label,
						mute,
						gain,
						gainHide,
						gainDecibelProvider,
						gainTicks,
						gainMeter,
						gainFilterPolicy,
						delayTime,
						hideDelay,
						delayDecibelProvider,
						delayFilterPolicy,
						polarity,
						polarityHide,
						muteAll,
						oemId,
						eqThumbnailVm,
						xOverThumbnailVm,
						thermalThresholdObserver,
						excursionThresholdObserver)

					{
						ShowEqCurveCommand = new DelegateCommand(() => _eva.GetEvent<ChannelStripShowOutputEqEvent>().Publish(model)),
						ShowXOverCurveCommand = new DelegateCommand(() => _eva.GetEvent<ChannelStripShowOutputXoverEvent>().Publish(model)),
						ShowLogsCommand = new DelegateCommand(() => _eva.GetEvent<ChannelStripShowLogsEvent>().Publish(model))
					};

					// Returning from inside the using blocks disposes the ticks, filter policy and
					// protection meter leases before the caller receives vm.
					return vm;
				}
			}
		}
	}
}
