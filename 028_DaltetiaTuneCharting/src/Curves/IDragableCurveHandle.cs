using System.Windows;

namespace Daltetia.Tune.Charting.Curves
{
    /// <summary>
    /// Defines a curve handle that a <see cref="CurveDragHandleLabel"/> can be attached to.</summary>
	public interface IDragableCurveHandle
	{
        /// <summary>
        /// Indicates a curve's <see cref="CurveDragHandleLabel"/>. 
        /// </summary>
        CurveDragHandleLabel CurveLabel { get; }

        /// <summary>
        /// Attach a <see cref="CurveDragHandleLabel"/>
        /// </summary>
        /// <param name="handle">The label that identifies a curve.</param>
		void Attach(CurveDragHandleLabel handle);
	}
}
