using Daltetia.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Tune.Charting
{
    /// <summary>
    /// Which corner beside a handle its parameter panel is placed in; Unresolved (0) means no
    /// corner has been picked yet.
    /// </summary>
    public enum ParamQuadrant
    {
        Unresolved = 0, 
        TopLeft = 1, 
        TopRight = 2, 
        BottomLeft = 3, 
        BottomRight = 4
    }

    /// <summary>
    /// Picks a ParamQuadrant for a handle within a region; SetRegion should come before Resolve so
    /// there is an area to test against.
    /// </summary>
    internal interface IParamsQuandrantSelector
    {
        /// <summary>
        /// Runs the resolution procedure using the specified handle element and optional drag start position. 
        /// </summary>
        /// <param name="handleElement">The element the <see cref="ParamQuadrant"/> is resolved from.</param>
        /// <param name="dragStartPosition">An optional drag start point.</param>
        void Resolve(UserControl handleElement, Point? dragStartPosition);
        /// <summary>
        /// Sets the region the <see cref="ParamQuadrant"/> will be resolved from.
        /// </summary>
        /// <param name="region"><see cref="Rect"/> that completely covers the test area.</param>
        void SetRegion(Rect region);
    }
}
