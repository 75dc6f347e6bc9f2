/*
 * Writes the saved sizes back onto the grid's row and column definitions, but only when the grid's
 * current actual height and width exactly equal those stored in the layout; otherwise nothing
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Core.Behaviors.Providers
{
    internal sealed class RestoreGridLayoutRowsProvider
    {
        public void Execute(SplitGridLayout layout, Grid grid)
        {
            if (grid.ActualHeight != layout.ActualHeight || grid.ActualWidth != layout.ActualWidth)
                return;
            foreach (var r in layout.Rows)
            {
                grid.RowDefinitions[r.Index].Height = new GridLength(r.Value, r.GridUnitType);
            }
            foreach (var r in layout.Cols)
            {
                grid.ColumnDefinitions[r.Index].Width = new GridLength(r.Value, r.GridUnitType);
            }
        }
    }
}
