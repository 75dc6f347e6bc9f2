/*
 * Builds crossover views for output channels. The internal Create turns one channel into a
 * crossover curve plus high-pass and low-pass parameter view models that share that curve, its
 * colours and hide observers. The public Create wraps that result for one channel, then adds the
 * limiter features registered for the device model and, when present, a driver impedance panel,
 * each separated by AccentedSeparatorViewModel entries. CreateCombined runs the internal Create
 * for every output of a drive module, putting all curves in one chart and the parameters in
 * per-channel groups. As a shared MEF part, one instance serves every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class XOverEqCurveParamViewModelsFactory
	{
		readonly IOutputEqCurvesBrushFactory _brushFactory;
		readonly IHideObserverFactory _hideObserverViewModelFactory;
		readonly SharedCurveGraphingConfiguration _graphingConfig;
		readonly SupportedFilterViewModelFactory _filtersVmFactory;
		readonly ExportFactory<IXOverCurveViewModelFactory> _xOverCurveFactory;
		/// <summary>
		/// Every exported limiter feature is imported with its metadata; Create keeps only those
		/// whose SupportedModels include the channel's model.
		/// </summary>
		readonly IEnumerable<ExportFactory<IOutputDeviceLimiterFeature, IExportDeviceLimiterFeatureMetadata>> _limiterFactories;

		[ImportingConstructor]
		public XOverEqCurveParamViewModelsFactory(IHideObserverFactory hideObserverViewModelFactory,
			SharedCurveGraphingConfiguration graphingConfig,
			SupportedFilterViewModelFactory filtersVmFactory,
			ExportFactory<IXOverCurveViewModelFactory> xOverCurveFactory,
			[ImportMany]IEnumerable<ExportFactory<IOutputDeviceLimiterFeature, IExportDeviceLimiterFeatureMetadata>> limiterFactories,
			IOutputEqCurvesBrushFactory brushFactory)
		{
			_brushFactory = brushFactory;
			_hideObserverViewModelFactory = hideObserverViewModelFactory;
			_graphingConfig = graphingConfig;
			_filtersVmFactory = filtersVmFactory;
			_xOverCurveFactory = xOverCurveFactory;
			_limiterFactories = limiterFactories;
		}

		public CombinedOutputXoverViewModel CreateCombined(DriveModule module)
		{
			var curves = new List<ResponseCurveBase>();
			var parameters = new List<object>();
			var oemId = module.SourceDevice.DeviceInfo.OemBrandId;
			foreach (var output in module.Outputs)
			{
				XOverCurveViewModel curveVm;
				XOverHighPassFilterParamViewModel hpParamVm;
				XOverLowPassFilterParamViewModel lpParamVm;
				Create(output, out curveVm, out hpParamVm, out lpParamVm);

				var parameterVms = new List<object>
				{
					hpParamVm,
					new AccentedSeparatorViewModel(),
					lpParamVm,
				};

				curves.Add(curveVm);
				// From the second output on, a trailing separator is appended to that output's
				// group: with three outputs the first group is [hp, separator, lp] and the second
				// and third end with an extra separator.
				if (parameters.Any())
					parameterVms.Add(new AccentedSeparatorViewModel());

				// ChannelNameInfo uses FirstOrDefault, so a channel without an InfoBandName gets
				// null rather than an exception.
				parameters.Add(new ChannelOutputXoverViewModel
				{
					ChannelNo = output.ChannelNo,
					CurveParameters = parameterVms,
					ChannelNameInfo = output.Values.OfType<InfoBandName>().FirstOrDefault()
				});

			}

			return new CombinedOutputXoverViewModel(module)
			{
				ChartStyle = _graphingConfig.XoverChartStyle,
				Curves = new System.Collections.ObjectModel.ObservableCollection<ResponseCurveBase>(curves),
				CurveParameters = parameters
			};
		}

		public OutputXoverViewModel Create(IOutputDspModel channel, string oemId /* OEM brand identifier */)
		{
			var @params = new List<object>();
			var curves = new List<ResponseCurveBase>();

			XOverCurveViewModel curveVm;
			XOverHighPassFilterParamViewModel hpParamVm;
			XOverLowPassFilterParamViewModel lpParamVm;
			Create(channel, out curveVm, out hpParamVm, out lpParamVm);
			curves.Add(curveVm);

			@params.Add(hpParamVm);
			@params.Add(new AccentedSeparatorViewModel());
			@params.Add(lpParamVm);


			// The parent's model number is cast to SupportedModelTypes to match the metadata, and
			// the matches are sorted by DisplayOrder, so order 1 is listed before order 2.
			var limiters = _limiterFactories.Where(i => i.Metadata.SupportedModels.Contains((SupportedModelTypes)channel.Parent.InterfaceInfo.ModelNumber))
				.OrderBy(i => i.Metadata.DisplayOrder).ToList();

			// One mediator is shared by every limiter view model initialised in this call.
			var hideRefresher = new RefreshHidesMediator();

			limiters.ForEach(f =>
			{
				@params.Add(new AccentedSeparatorViewModel());

				// Each feature comes from a new export and is initialised with the channel, the
				// shared mediator and the OEM brand id before it is listed.
				var paramVm = f.CreateExport().Value;
				paramVm.Init(channel, hideRefresher, oemId);
				@params.Add(paramVm);
			});



			// The impedance panel appears only when the channel has a DriverLoad value; it then
			// needs exactly one DriverMinImpedance and one DriverMaxImpedance, or Single throws.
			if (channel.Values.OfType<DriverLoad>().Any())
			{
				@params.Add(new AccentedSeparatorViewModel());
				@params.Add(new DriverImpedanceViewModel(channel.Values.OfType<DriverMinImpedance>().Single(),
					channel.Values.OfType<DriverMaxImpedance>().Single()) { Title = "Driver Impedance" });
			}

			var vm = new OutputXoverViewModel(channel)
			{
				ChartStyle = _graphingConfig.XoverChartStyle,
				Curves = new System.Collections.ObjectModel.ObservableCollection<ResponseCurveBase>(curves),
				CurveParameters = @params
			};

			return vm;
		}

		internal void Create(IOutputDspModel channel, out XOverCurveViewModel curve,
			out XOverHighPassFilterParamViewModel hpParamVm, out XOverLowPassFilterParamViewModel lpParamVm)
		{
			//  High-pass filter setup.
			var hpFiltersVm = _filtersVmFactory.Create(channel.XOverHighPassFilters);
			// Single requires exactly one XOverHighPassEqParameters set in EqCurveParameters; the
			// low-pass side below has the same requirement.
			var hpRanger = new EntityPickerProvider(channel.EqCurveParameters.OfType<XOverHighPassEqParameters>().Single().Values);
			var hpFrequency = hpRanger.FetchOne<HpfFrequency>();
			var hpHideFrequency = hpRanger.FetchOne<HpfHideFrequency>();
			var hpShape = hpRanger.FetchOne<HpfShape>();
			var hpHideShape = hpRanger.FetchOne<HpfHideShape>();

			// Low-pass filter setup.
			var lpFiltersVm = _filtersVmFactory.Create(channel.XOverLowPassFilters);
			var lpRanger = new EntityPickerProvider(channel.EqCurveParameters.OfType<XOverLowPassEqParameters>().Single().Values);
			var lpFrequency = lpRanger.FetchOne<LpfFrequency>();
			var lpHideFrequency = lpRanger.FetchOne<LpfHideFrequency>();
			var lpShape = lpRanger.FetchOne<LpfShape>();
			var lpHideShape = lpRanger.FetchOne<LpfHideShape>();


			// The shared response range is cloned so this curve gets its own copy, and that one
			// copy is passed for both the high-pass and low-pass halves.
			var range = (ResponseFreqRangeCollection)_graphingConfig.XoverResponseRange.Clone();
			// Channel numbers are 1-based and the brush index is zero-based: channel 1 takes brush
			// 0, channel 4 takes brush 3.
			var curveColor = _brushFactory.CreateXOverBrushes(channel.ChannelNo - 1);

			// uses a single new instance of xover curve becasue the same instance is used for graphing and UI.
			using (var xOverCurveFac = _xOverCurveFactory.CreateExport())
			{
				// The identifiers embed the channel number, so channel 3 gets "Tune / XOver / 3"
				// and "Xover #3"; each half takes its frequency values, current frequency, filters
				// and current shape.
				curve = xOverCurveFac.Value.Create($"Tune / XOver / {channel.ChannelNo}", $"Xover #{channel.ChannelNo}", _graphingConfig.XoverChartStyle,
					curveColor, range,
					hpFrequency.QuantisedValues, hpFrequency.Value, channel.XOverHighPassFilters, hpShape.Value,
					range, lpFrequency.QuantisedValues, lpFrequency.Value, channel.XOverLowPassFilters, lpShape.Value, false);
			}

			// Each observer reads the Value of one hide entity; despite the names, the first
			// watches the low-pass frequency hide and the second the high-pass frequency hide.
			var hiddenCurveApplicator = _hideObserverViewModelFactory.Create(lpHideFrequency, i => i.Value);
			var hiddenHpHiddenCurveApplicator = _hideObserverViewModelFactory.Create(hpHideFrequency, i => i.Value);
			var hideLpShapeApplicator = _hideObserverViewModelFactory.Create(lpHideShape, i => i.Value);
			var hideHpShapeObserver = _hideObserverViewModelFactory.Create(hpHideShape, i => i.Value);

			// Each combined observer pairs one side's frequency-hide and shape-hide observers and
			// goes to that side's parameter view model, next to the frequency-only observer.
			var hpFrequencyHideObserver = _hideObserverViewModelFactory.Create(hiddenHpHiddenCurveApplicator, hideHpShapeObserver);
			var lpFrequencyHideObserver = _hideObserverViewModelFactory.Create(hiddenCurveApplicator, hideLpShapeApplicator);


			var hpFilterPaletteVm = new XOverHighPassFilterPaletteViewModel(curve, hpShape, hpFiltersVm, hideHpShapeObserver);
			var lpFilterPaletteVm = new XOverLowPassFilterPaletteViewModel(curve, lpShape, lpFiltersVm, hideLpShapeApplicator );

			// Both parameter view models take their dial cursor from the matching half of the same
			// curve and share one brush set, so high and low pass use the same resting and focus
			// colours.
			hpParamVm = new XOverHighPassFilterParamViewModel(hpFrequency, hiddenHpHiddenCurveApplicator, hpFrequencyHideObserver, curve)
			{
				Title = "High Pass Filter",
				FilterPalette = hpFilterPaletteVm,
				FrequencyDialCursor = curve.HighPass.FrequencyDialCursor,
				CurveColor = curveColor.RestingStroke,
				CurveColorHighOpacity = curveColor.InputFocusStroke
			};


			lpParamVm = new XOverLowPassFilterParamViewModel(lpFrequency, hiddenCurveApplicator, lpFrequencyHideObserver, curve)
			{
				Title = "Low Pass Filter",
				FilterPalette = lpFilterPaletteVm,
				FrequencyDialCursor = curve.LowPass.FrequencyDialCursor,
				CurveColor = curveColor.RestingStroke,
				CurveColorHighOpacity = curveColor.InputFocusStroke
			};




		}
	}
}
