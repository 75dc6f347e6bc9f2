/*
 * Immutable event data reporting an EQ curve's all-pass mode state together with its gain, curve
 * type and curve index, all fixed by the constructor.
 */
using System;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
	public class AllPassStateChangedEventHandlerArgs : EventArgs
	{
		public AllPassStateChangedEventHandlerArgs(bool isAllPassFilterMode, double gain, EqCurveType type, int curveIndex)
		{
			this.IsAllPassFilterMode = isAllPassFilterMode;
			this.Gain = gain;
			this.EqCurveType = type;
			this.CurveIndex = curveIndex;
		}

		public bool IsAllPassFilterMode { get; }

		public double Gain { get; }

		public EqCurveType EqCurveType { get; }

		public int CurveIndex { get; }
	}
}
