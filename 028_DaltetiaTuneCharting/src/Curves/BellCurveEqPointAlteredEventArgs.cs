/*
 * Carries the state of one bell-curve EQ point after an edit: its width, gain, frequency and
 * all-pass mode, plus flags saying which of width, frequency and gain changed. The setters are
 * internal, so only this assembly fills them.
 */
using System;
using System.Windows;
using Daltetia.Graphing.Services;

namespace Daltetia.Tune.Charting.Curves
{
	public sealed class BellCurveEqPointAlteredEventArgs : EventArgs
	{
		#region Properties

		public bool IsWidthAltered
		{
			get;
			internal set;
		}

		public bool IsFrequencyAltered
		{
			get;
			internal set;
		}

		public bool IsGainAltered
		{
			get;
			internal set;
		}

		public double Width
		{
			get;
			internal set;
		}

		public double Gain
		{
			get;
			internal set;
		}

		public double Frequency
		{
			get;
			internal set;
		}

        public bool IsAllPassFilterMode
        {
            get;
            internal set;
        }
        #endregion
    }
}
