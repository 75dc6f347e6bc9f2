/*
 * Decides whether a saved split-grid layout may be applied to a live grid by checking that the two
 * still have the same shape. It returns false at the first mismatch in splitter count, row or
 * column count, splitter positions, or any saved row's or column's unit type, pixel size or
 * minimum size, and returns true only when all of them agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Daltetia.Core.Behaviors.Providers
{
    internal sealed class GridSplitterLayoutPermissionPolicy
    {
        public bool Grant(SplitGridLayout layout, Grid grid, Dictionary<GridSplitter, GridSplitterInfo> gridSplitters)
        {
            if (!gridSplitters.Any())
                return false;
            if (!layout.SplitterGridPositions.Any())
                return false;
            if (gridSplitters.Count != layout.SplitterGridPositions.Count)
                return false;

            if (layout.Rows.Count != grid.RowDefinitions.Count || layout.Cols.Count != grid.ColumnDefinitions.Count)
                return false;

            // Pairs each saved splitter position with every found splitter at the same (Col, Row);
            // the result holds one saved entry per match.
            var gss = layout.SplitterGridPositions.Join(gridSplitters.Values, s1 => (s1.Col, s1.Row), s2 =>(s2.Col,s2.Row), (s1, s2) => s1);
            if(!gss.Any())
                return false;
            // The splitter counts are already equal, so a match for every saved position is
            // required. For example, saved (1,0),(3,0) against found (1,0),(2,0) gives one match,
            // and the layout is rejected.
            if (gss.Count() != layout.SplitterGridPositions.Count)
                return false;

            foreach(var r in layout.Rows)
            {
                var rowDefinition = grid.RowDefinitions[r.Index];
                if (rowDefinition.Height.GridUnitType != r.GridUnitType)
                    return false;
                // The stored value is compared only for pixel sizes; star and auto rows pass with
                // any stored value.
                if(rowDefinition.Height.IsAbsolute)
                    if (r.Value != rowDefinition.Height.Value)
                        return false;
                if (rowDefinition.MinHeight != r.MinLength)
                    return false;
            }
            
            foreach (var r in layout.Cols)
            {
                var colDefinition = grid.ColumnDefinitions[r.Index];
                if (colDefinition.Width.GridUnitType != r.GridUnitType)
                    return false;
                if (colDefinition.Width.IsAbsolute)
                    if (r.Value != colDefinition.Width.Value)
                        return false;
                if (colDefinition.MinWidth != r.MinLength)
                    return false;
            }
            return true;
        }
    }
}
