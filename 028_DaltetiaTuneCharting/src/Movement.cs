using Daltetia.Diagnostics;
using Daltetia.Math;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Daltetia.Tune.Charting
{
    /// <summary>
    /// Controls a curve handle's allowed drag behavior.
    /// </summary>
    /// <remarks>
    /// Defines the <see cref="Movement"/> options for curve drag handles:
    /// <list type="bullet">
    /// <item><description><see cref="Fixed"/> — no dragging allowed.</description></item>
    /// <item><description><see cref="Free"/> — drag in any direction.</description></item>
    /// <item><description><see cref="Horizontal"/> — drag along the x-axis only.</description></item>
    /// <item><description><see cref="Vertical"/> — drag along the y-axis only.</description></item>
    /// </list>
    /// </remarks>
    public enum Movement
	{
        /// <summary>No dragging is allowed.</summary>
		Fixed,
        /// <summary>Dragging in any direction is allowed.</summary>
		Free,
        /// <summary>Dragging along the x-axis only.</summary>
        Horizontal,
        /// <summary>Dragging along the y-axis only.</summary>
		Vertical
	}
}
