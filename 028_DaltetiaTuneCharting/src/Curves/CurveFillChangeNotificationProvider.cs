/*
 * Picks one of two brush pairs, each with a highlighted and a resting fill, by the sign of a
 * magnitude, and announces a switch through BrushChanged. The constructor copies the four brushes
 * from IEqCurveColors, freezes them on the application dispatcher and calls Initialize, which sets
 * the pair without raising the event. Update later compares the new sign with the stored one and
 * raises BrushChanged only when they differ.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daltetia.Tune.Charting.Curves
{
	internal sealed class CurveFillChangedEventArg : EventArgs
	{
		public LinearGradientBrush InputFocusBrush { get; }
		public LinearGradientBrush RestingFillBrush { get; }

		public CurveFillChangedEventArg(LinearGradientBrush inputFocusBrush, LinearGradientBrush restingBrush)
		{
			InputFocusBrush = inputFocusBrush;
			RestingFillBrush = restingBrush;
        }
	}

	internal sealed class CurveFillChangeNotificationProvider
	{
		private readonly LinearGradientBrush _positiveHighlightedInnerFill;
		private readonly LinearGradientBrush _negativeHighlightedInnerFill;
		private readonly LinearGradientBrush _positiveRestingInnerFill;
		private readonly LinearGradientBrush _negativeRestingInnerFill;

		public event EventHandler<CurveFillChangedEventArg> BrushChanged;

		/// <summary>
		/// Last sign seen: -1, 0 or 1. Zero selects the positive brushes, so magnitudes 2 and 0
		/// give the same fill.
		/// </summary>
		private int _currentMagnitudeSign;

		public LinearGradientBrush InputFocusFill { get; private set; }
		public LinearGradientBrush RestingFill { get; private set; }

		private void SetBrushes()
		{
			bool isNegative = _currentMagnitudeSign < 0;
			InputFocusFill = isNegative ? _negativeHighlightedInnerFill : _positiveHighlightedInnerFill;
			RestingFill = isNegative ? _negativeRestingInnerFill : _positiveRestingInnerFill;
        }

		public void Initialize(double magnitude)
		{
			_currentMagnitudeSign = System.Math.Sign( magnitude );
			SetBrushes( );
        }

		public void Update( double magnitude )
		{
			// System.Math.Sign throws on NaN. Moving from 3 to 0 changes the sign from 1 to 0 and raises
			// BrushChanged, even though the positive brushes stay the same.
			int sign = System.Math.Sign( magnitude );
			if ( _currentMagnitudeSign == sign )
				return;

			_currentMagnitudeSign = sign;
			SetBrushes();

			// A handler's exception is caught and dropped, so the new sign and brushes are kept
			// and Update returns normally.
			try
			{
				BrushChanged?.Invoke( this, new CurveFillChangedEventArg( InputFocusFill, RestingFill ) );
			}
			catch ( Exception )		//Fault might be contained
			{
			}
		}

		public CurveFillChangeNotificationProvider( IEqCurveColors colors, double magnitude )
		{
			_positiveHighlightedInnerFill = colors.PositiveHighlightedInnerFill;
			_negativeHighlightedInnerFill = colors.NegativeHighlightedInnerFill;
			_positiveRestingInnerFill = colors.PositiveRestingInnerFill;
			_negativeRestingInnerFill = colors.NegativeRestingInnerFill;

			// Frozen brushes can be read from any thread, which lets the same instances be handed
			// out from Update on whatever thread it runs.
			Application.Current.Dispatcher.Invoke( ( ) =>
			{
				_negativeRestingInnerFill.Freeze();
				_positiveHighlightedInnerFill.Freeze();
				_positiveRestingInnerFill.Freeze();
				_negativeHighlightedInnerFill.Freeze();
			} );

			Initialize( magnitude );
        }
	}
}
