/*
 * Captures a WPF Grid's current layout into a SplitGridLayout. It records the rendered size, each
 * row height and column width with its unit and minimum, and the row and column of each
 * GridSplitter child.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Daltetia.Core.Behaviors.Providers
{
    internal sealed class SplitGridLayoutFactory
    {
        public SplitGridLayout Create(Grid grid)
        {
            var splitGrid = new SplitGridLayout()
            {
                ActualHeight = grid.ActualHeight,
                ActualWidth = grid.ActualWidth
            };

            foreach (var row in grid.RowDefinitions)
            {
                // IndexOf searches the collection for this row, so Index is the row's position;
                // for example, the third row gets Index 2.
                splitGrid.Rows.Add(Convert(row.Height, row.MinHeight, grid.RowDefinitions.IndexOf(row)));
            }

            foreach (var col in grid.ColumnDefinitions)
            {
                splitGrid.Cols.Add(Convert(col.Width, col.MinWidth, grid.ColumnDefinitions.IndexOf(col)));
            }

            foreach (var child in grid.Children)
            {
                // Only GridSplitter children are recorded, and other child elements are skipped.
                var splitter = child as GridSplitter;

                if (splitter != null)
                {
                    // Grid.GetRow and Grid.GetColumn return 0 when the attached property was never
                    // set.
                    int row = Grid.GetRow(splitter);
                    int col = Grid.GetColumn(splitter);

                    splitGrid.SplitterGridPositions.Add(new GridSplitterInfo { Col = col, Row = row });
                }
            }

            return splitGrid;
        }

        /// <summary>
        /// Splits GridLength into a plain double and a unit enum so that both can serialize as XML
        /// attributes.
        /// </summary>
        private SplitGridLayoutLength Convert(System.Windows.GridLength length, double minLength, int index)
        {
            return new SplitGridLayoutLength
            {
                Value = length.Value,
                GridUnitType = length.GridUnitType,
                MinLength = minLength,
                Index = index
            };
        }
    }
}
