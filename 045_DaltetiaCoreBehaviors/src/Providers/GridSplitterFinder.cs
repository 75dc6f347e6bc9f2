/*
 * Collects the GridSplitter controls that are direct children of a grid and records each one's
 * attached row and column, keyed by the splitter instance.
 */
using System.Collections.Generic;
using System.Windows.Controls;
namespace Daltetia.Core.Behaviors.Providers
{
    internal sealed class GridSplitterFinder
    {
        public Dictionary<GridSplitter, GridSplitterInfo> Parse(Grid grid)
        {
            var gridSplitters = new Dictionary<GridSplitter, GridSplitterInfo>();
            foreach (var uiElement in grid.Children)
            {
                // Splitters nested inside other panels are not found, because only the grid's own
                // children are looped over.
                if (uiElement is GridSplitter gs)
                {
                    var r = Grid.GetRow(gs);
                    var c = Grid.GetColumn(gs);
                    gridSplitters.Add(gs, new GridSplitterInfo() { Col = c, Row = r});
                }
            }
            return gridSplitters;
        }
    }
}
