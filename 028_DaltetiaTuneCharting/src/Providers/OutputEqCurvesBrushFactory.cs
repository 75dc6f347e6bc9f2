/*
 * Supplies colour sets for output EQ curves. The colours are read once, when the shared instance
 * is built, from the "output.curve.colors.xml" resource that the base class fetches. Each Create
 * method pairs a curve's colour entry with opacity entries looked up by key in the configuration's
 * opacity lists, then wraps them with the injected brush factory. The sum ("sigma") line prefers
 * an application resource and falls back to the configuration.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Daltetia.Tune.Charting.Config;
using Daltetia.Xml;

namespace Daltetia.Tune.Charting.Providers
{
	[Export(typeof(IOutputEqCurvesBrushFactory))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class OutputEqCurvesBrushFactory :
		EqCurvesBrushFactoryBase,
		IOutputEqCurvesBrushFactory
	{
		private readonly OutputCurveColors _colors;

		private readonly BrushFactory _factory;

		[ImportingConstructor]
		public OutputEqCurvesBrushFactory(BrushFactory factory)
		{
			_factory = factory;
			// The stream is disposed when the constructor ends, after deserialisation.
			using var stream = Fetch("output.curve.colors.xml");
			_colors = XmlFile.Deserialize<OutputCurveColors>(stream);
		}

		public SolidColorBrush CreateSigmaLineBrush()
		{
			static SolidColorBrush GetBrush()
			{
				// create copy of resource to avoid freezable context mismatch
				var resource = Application.Current?.TryFindResource(
					"SumCurveLineBrush") as SolidColorBrush;

				return resource is null ? null : new SolidColorBrush(resource.Color);
			}

			// Reads the resource directly when already on the UI thread, and otherwise routes the
			// read through a synchronous Invoke. With no running application the result is null.
			var copy = Application.Current is { } application
				? (application.Dispatcher.CheckAccess()
					? GetBrush() : application.Dispatcher.Invoke(GetBrush))
				: default;

			// Fallback when the resource is missing: the configured sigma colour at the
			// input-focus opacity of the stroke-opacity entry keyed by
			// SigmaLine.CurveStrokeOpacity.
			return copy ?? _factory.ToBrush(
				_colors.SigmaLine,
				_colors.CurveStrokesOpacity
					.First(i => i.Key == _colors.SigmaLine.CurveStrokeOpacity)
					.InputFocus);
		}

		/// <summary>
		/// The index selects the bell entry and must be in range. Each First throws if the
		/// configuration has no entry with the referenced opacity key.
		/// </summary>
		public IEqCurveColors CreateBellBrushes(int index) => new EqCurveColors(
			$"output bell {index}",
			_colors.Bells[index],
			_colors.OpacityConfigs
				.First(i => i.Key == _colors.Bells[index].InputFocusOpacityFill),
			_colors.OpacityConfigs
				.First(i => i.Key == _colors.Bells[index].RestingOpacityFill),
			_factory,
			_colors.GrabHandlesOpacity
				.First(i => i.Key == _colors.Bells[index].GrabHandleOpacity),
			_colors.CurveStrokesOpacity
				.First(i => i.Key == _colors.Bells[index].CurveStrokeOpacity));

		public IEqCurveColors CreateXOverBrushes(int index) => new EqCurveColors(
			$"output bell {index}",
			_colors.XOvers[index],
			_colors.OpacityConfigs
				.First(i => i.Key == _colors.XOvers[index].InputFocusOpacityFill),
			_colors.OpacityConfigs
				.First(i => i.Key == _colors.XOvers[index].RestingOpacityFill),
			_factory,
			_colors.GrabHandlesOpacity
				.First(i => i.Key == _colors.XOvers[index].GrabHandleOpacity),
			_colors.CurveStrokesOpacity
				.First(i => i.Key == _colors.XOvers[index].CurveStrokeOpacity));

		/// <summary>
		/// Uses the same lookups as above, for the single FIR colour entry.
		/// </summary>
		public IEqCurveColors CreateFirBrushes() => new EqCurveColors(
			"output FIR",
			_colors.Fir,
			_colors.OpacityConfigs.First(i => i.Key == _colors.Fir.InputFocusOpacityFill),
			_colors.OpacityConfigs.First(i => i.Key == _colors.Fir.RestingOpacityFill),
			_factory,
			_colors.GrabHandlesOpacity.First(i => i.Key == _colors.Fir.GrabHandleOpacity),
			_colors.CurveStrokesOpacity.First(i => i.Key == _colors.Fir.CurveStrokeOpacity));

		public IEqCurveColors CreateHighShelfBrushes() => new EqCurveColors(
			"High shelf",
			_colors.HighShelf,
			_colors.OpacityConfigs
				.First(i => i.Key == _colors.HighShelf.InputFocusOpacityFill),
			_colors.OpacityConfigs
				.First(i => i.Key == _colors.HighShelf.RestingOpacityFill),
			_factory,
			_colors.GrabHandlesOpacity
				.First(i => i.Key == _colors.HighShelf.GrabHandleOpacity),
			_colors.CurveStrokesOpacity
				.First(i => i.Key == _colors.HighShelf.CurveStrokeOpacity));

		public IEqCurveColors CreateLowShelfBrushes() => new EqCurveColors(
			"Low shelf",
			_colors.LowShelf,
			_colors.OpacityConfigs.First(i => i.Key == _colors.LowShelf.InputFocusOpacityFill),
			_colors.OpacityConfigs.First(i => i.Key == _colors.LowShelf.RestingOpacityFill),
			_factory,
			_colors.GrabHandlesOpacity.First(i => i.Key == _colors.LowShelf.GrabHandleOpacity),
			_colors.CurveStrokesOpacity.First(i => i.Key == _colors.LowShelf.CurveStrokeOpacity));
	}
}
