using System.Windows.Controls;
using Daltetia.Session;
using Daltetia.Graphing.Services;
using Daltetia.Diagnostics;
using Daltetia.Xml;
using System.Windows;
using Daltetia.Data;

namespace Daltetia.Tune.Charting.Curves
{
    /// <summary>
    /// Describes a curve's visual activation state.
    /// </summary>
	public interface ICurveVisualState
	{
        /// <summary>
        /// Shows visual activation.
        /// </summary>
		void ShowHightlight();

        /// <summary>
        /// Removes visual activation.
        /// </summary>
		void RemoveHightlight();
	}
}
