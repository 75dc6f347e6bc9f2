/*
 * Builds a crossover curve view model from a high-pass part and a low-pass part that draw on one
 * shared polyline. Create makes the polyline and a set of shared stroke and fill brushes, then
 * freezes the brushes and styles the polyline on the application dispatcher. It then builds each
 * part, which gets its own coefficient calculator, frequency response, quantised frequency filter,
 * drag-handle label and two dial cursors. Each part hands back its response through an out
 * parameter, and both responses are subscribed into one summed collection. That collection goes,
 * with the polyline and stroke colors, into the returned XOverCurveViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using Prism.Events;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.Tune.Charting.Providers
{
	[Export( typeof( IXOverCurveViewModelFactory ) )]
	[PartCreationPolicy( CreationPolicy.NonShared )]
	internal sealed class XOverCurveViewModelFactory : IXOverCurveViewModelFactory
	{
		/// <summary>
		/// Each part build asks this for a fresh export and disposes it when its using block ends.
		/// </summary>
		private readonly ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> _findNearestQuantDblFact;
		private readonly IEventAggregator _eventAggregator;
		private readonly EqCurvePolylineFactory _polylineFactory;

		[ImportingConstructor]
		public XOverCurveViewModelFactory( ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> findNearestQuantDblFact, IEventAggregator eventAggregator, EqCurvePolylineFactory polylineFactory )
		{
			_findNearestQuantDblFact = findNearestQuantDblFact;
			_eventAggregator = eventAggregator;
			_polylineFactory = polylineFactory;
		}

		public XOverCurveViewModel Create( string name, string label, ChartStyleInfo chartStyle, IEqCurveColors colors, ResponseFreqRangeCollection highPassResponseRange, IReadOnlyList<IQuantisedItem> highPassQuantizedValues, double initialHighPassFrequency, IReadOnlyList<ISupportedFilter> highPassFilters, int initialHighPassFilterId, ResponseFreqRangeCollection lowPassResponseRange, IReadOnlyList<IQuantisedItem> lowPassQuantizedValues, double initialLowPassFrequency, IReadOnlyList<ISupportedFilter> lowPassFilters, int initialLowPassFilterId, bool readOnly )
		{
			var actualCurve = _polylineFactory.Create( colors );
			// One brush set shared by both parts; its fill is always the positive resting fill.
			var sharedCurveColors = new SharedXoverCurveColors
										{
											FocusedStrokeColor = colors.InputFocusStroke,
											RestingStrokeColor = colors.RestingStroke,
											RestingFill = colors.PositiveRestingInnerFill
										};

			// The polyline is a WPF element, so its Stroke and Fill are set on the dispatcher
			// thread, after the shared brushes are frozen.
			Application.Current.Dispatcher.Invoke(
							() =>
								{
									sharedCurveColors.FocusedStrokeColor.Freeze( );
									sharedCurveColors.RestingStrokeColor.Freeze( );
									sharedCurveColors.RestingFill.Freeze( );
									actualCurve.Stroke = sharedCurveColors.RestingStrokeColor;
									actualCurve.Fill = sharedCurveColors.RestingFill;
								} );

			FrequencyResponseCollection highPassResponse;
			var highPassCurveViewmodel = CreateHighPass( name, "HP", highPassResponseRange, initialHighPassFrequency, initialHighPassFilterId, highPassQuantizedValues, highPassFilters, chartStyle, colors, readOnly, actualCurve, sharedCurveColors, out highPassResponse );

			FrequencyResponseCollection lowPassResponse;
			var lowPassCurveViewmodel = CreateLowPass( name, "LP", lowPassResponseRange, initialLowPassFrequency, initialLowPassFilterId, lowPassQuantizedValues, lowPassFilters, chartStyle, colors, readOnly, actualCurve, sharedCurveColors, out lowPassResponse );

			// Both out responses must be filled before this step; the summed collection subscribes
			// to them in high-pass, low-pass order.
			var summedRespCollection = new SummedFrequencyResponseCollection( "xover.eq.sum.response", _eventAggregator );
			summedRespCollection.Subscribe( new List<FrequencyResponseCollection>( ) { highPassResponse, lowPassResponse } );

			var curveViewmodel = new XOverCurveViewModel( highPassCurveViewmodel, lowPassCurveViewmodel, summedRespCollection, colors.RestingStroke, colors.InputFocusStroke, actualCurve );
			return curveViewmodel;
		}

		private XOverLowPassFilterCurveViewModel CreateLowPass(string name, string label, ResponseFreqRangeCollection responseRange, double initialFrequency, int initialFilterId, IReadOnlyList<IQuantisedItem>FreqQuants, IReadOnlyList<ISupportedFilter> filters, ChartStyleInfo chartStyle, IEqCurveColors colors, bool readOnly, Polyline actualCurve, SharedXoverCurveColors sharedCurveColors, out FrequencyResponseCollection frequencyResponse )
		{
			// The low-pass counts as out of range when the range point found for the initial
			// frequency is at or past the range's last frequency. For example, a range ending at
			// 20000 with a found point of 20000 gives isOut true.
			double highestIn = responseRange.Last( ).Frequency;     //Low-pass
			var rangePoint = responseRange.FindAfterOrDefault( initialFrequency );
			var outFreq = rangePoint.Frequency;
			bool isOut = outFreq >= highestIn;

			var calc = new XoverCoefficientsCalculator( new BiquadConformalMapFactory( ) );
			// Same call as in CreateHighPass except for the second argument, which is false here
			// and true there; the filter id is cast straight to XoverShape.
			var biquad = calc.Calc( (XoverShape)initialFilterId, false, isOut, rangePoint.Frequency, 0 );
			frequencyResponse = new FrequencyResponseCollection( name + " / lpf", responseRange );

			if ( isOut )
				frequencyResponse.Flatten( );                   //Show just zero if out of range.
			else
				frequencyResponse.Evaluate( biquad );

			// The export is disposed when the block ends, including on the return, after the
			// filter and view model have been built from it.
			using ( var excf = _findNearestQuantDblFact.CreateExport( ) )
			{
				var frequencyFilter = excf.Value.Create( FindNearestQuantisedValuePolicy.EqualOrClosest, FreqQuants );
				// EqualOrClosest snaps the initial frequency to a quantised item; its Index later
				// places the frequency dial.
				var frequency = frequencyFilter.Parse( initialFrequency );
				// Starts at the first filter and keeps the last one whose DeviceValue equals the
				// id, so ids 1, 2, 2 with id 2 pick the third. With no match the first filter
				// stays, and an empty list makes First throw.
				var filter = filters.First( );
				foreach ( var f in filters )
				{
					if ( f.DeviceValue == initialFilterId )
						filter = f;
				}

				// The low-pass part gets the left-hand highlighted fill and stores the same
				// threshold used for isOut as its out frequency.
				var viewmodel = new XOverLowPassFilterCurveViewModel( actualCurve, colors.LeftHandHighlightedInnerFill, sharedCurveColors )
				{
					Name = name,
					_outFrequency = highestIn,      //Low-pass
					_rangePoint = rangePoint,
					ResponseRange = responseRange,
					FrequencyResponse = frequencyResponse,
					FirstResponse = frequencyResponse.First( ),
					LastResponse = frequencyResponse.Last( ),
					ChartStyle = chartStyle,
					CurveColorHighOpacity = colors.InputFocusStroke,
					CurveColor = colors.RestingStroke,
					FrequencyFilter = frequencyFilter,

					SupportedFilters = filters,
                    Calculator = calc,
					_frequency = frequency,
					_filter = filter,
					_isOut = isOut,
					IsReadOnly = readOnly
				};

				// The label is created on the dispatcher thread, then attached on the calling
				// thread.
				var eqCurveLabel = Application.Current.Dispatcher.Invoke( ( ) => new CurveDragHandleLabel( viewmodel, colors ) );
				viewmodel.Attach( eqCurveLabel );

				Console.WriteLine( name + " / Low Pass / " + viewmodel.Id + " created" );

				// Both cursors read and write the view model through the lambdas. The filter
				// cursor places itself with Situate, while the frequency cursor takes its index
				// from the parsed value.
				var supportedFiltersCursor = new IndexedDialCursorProvider<ISupportedFilter>( filters, ( ) => viewmodel.Filter, v => viewmodel.Filter = v );
				supportedFiltersCursor.Situate( );

				var freqCursor = new DoubleDialCursorProvider( FreqQuants, ( ) => viewmodel.Frequency, v => viewmodel.Frequency = v )
				{
					Index = frequency.Index
				};

				viewmodel.FrequencyDialCursor = freqCursor;
				viewmodel.SupportedFiltersCursor = supportedFiltersCursor;
				return viewmodel;
			}
		}

		private XOverHighPassFilterCurveViewModel CreateHighPass( string name, string label, ResponseFreqRangeCollection responseRange, double initialFrequency, int initialFilterId, IReadOnlyList<IQuantisedItem>FreqQuants, IReadOnlyList<ISupportedFilter> filters, ChartStyleInfo chartStyle, IEqCurveColors colors, bool readOnly, Polyline actualCurve, SharedXoverCurveColors sharedCurveColors, out FrequencyResponseCollection frequencyResponse )
		{
			// High-pass threshold: a found point at or below 20.2 counts as out, so 20.0 is out
			// and 25.0 is in.
			const double lowestIn = 20.2;     //High-pass.
			var rangePoint = responseRange.FindAfterOrDefault( initialFrequency );
			var outFreq = rangePoint.Frequency;
			bool isOut = outFreq <= lowestIn;

			var calc = new XoverCoefficientsCalculator( new BiquadConformalMapFactory( ) );
			// The out-of-range state is passed to the calculator as well as choosing Flatten
			// below.
			var biquad = calc.Calc( (XoverShape)initialFilterId, true, isOut, rangePoint.Frequency, 0 );
			frequencyResponse = new FrequencyResponseCollection( name + " / hpf", responseRange );

			if ( isOut )
				frequencyResponse.Flatten( );                   //Show just zero if out of range.
			else
				frequencyResponse.Evaluate( biquad );

			using ( var excf = _findNearestQuantDblFact.CreateExport( ) )
			{
				var frequencyFilter = excf.Value.Create( FindNearestQuantisedValuePolicy.EqualOrClosest, FreqQuants );
				var frequency = frequencyFilter.Parse( initialFrequency );
				var filter = filters.First( );
				foreach ( var f in filters )
				{
					if ( f.DeviceValue == initialFilterId )
						filter = f;
				}

				// From here the build mirrors CreateLowPass, but with the right-hand highlighted
				// fill and lowestIn as the out frequency.
				var viewmodel = new XOverHighPassFilterCurveViewModel( actualCurve, colors.RightHandHighlightedInnerFill, sharedCurveColors )
				{
					Name = name,
					_outFrequency = lowestIn,      //High-pass
					_rangePoint = rangePoint,
					ResponseRange = responseRange,
					FrequencyResponse = frequencyResponse,
					FirstResponse = frequencyResponse.First( ),
					LastResponse = frequencyResponse.Last( ),
					ChartStyle = chartStyle,
					CurveColorHighOpacity = colors.InputFocusStroke,
					CurveColor = colors.RestingStroke,
					FrequencyFilter = frequencyFilter,

					SupportedFilters = filters,
                    Calculator = calc,
					_frequency = frequency,
					_filter = filter,
					_isOut = isOut,
					IsReadOnly = readOnly
				};

				var eqCurveLabel = Application.Current.Dispatcher.Invoke( ( ) => new CurveDragHandleLabel( viewmodel, colors ) );
				viewmodel.Attach( eqCurveLabel );

				Console.WriteLine( name + " / High Pass / " + viewmodel.Id + " created" );

				var supportedFiltersCursor = new IndexedDialCursorProvider<ISupportedFilter>( filters, ( ) => viewmodel.Filter, v => viewmodel.Filter = v );
				supportedFiltersCursor.Situate( );

				var freqCursor = new DoubleDialCursorProvider( FreqQuants, ( ) => viewmodel.Frequency, v => viewmodel.Frequency = v )
				{
					Index = frequency.Index
				};

				viewmodel.FrequencyDialCursor = freqCursor;
				viewmodel.SupportedFiltersCursor = supportedFiltersCursor;
				return viewmodel;
			}
		}
	}
}
