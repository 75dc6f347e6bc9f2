using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.FullMode.Module.Converters
{
    /// <summary>
    /// Converts chart visibility/expansion state to grid row height.
    /// When a chart is visible (expanded), return star sizing; when hidden, return pixel(0).
    /// </summary>
    public class ChartExpansionConverter : IMultiValueConverter
    {
        // Row identifiers
        private const int Row0 = 100;
        private const int Row1 = 103;
        private const int Row2 = 106;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Until both bindings resolve, the row keeps full star size so nothing collapses
            // during layout.
            if (values.Length < 2
                || values[0] == DependencyProperty.UnsetValue
                || values[1] == DependencyProperty.UnsetValue)
            {
                return new GridLength(1, GridUnitType.Star);
            }

            // -1 marks an input that was neither an int nor a numeric string.
            int row = -1;
            int column = -1;

            // First value, as int or numeric string
            if (values[0] is int rowValue)
                row = rowValue;
            else if (values[0] is string rowStr && int.TryParse(rowStr, out int parsedRow))
                row = parsedRow;

            // Second value
            if (values[1] is int colValue)
                column = colValue;
            else if (values[1] is string colStr && int.TryParse(colStr, out int parsedCol))
                column = parsedCol;

            // An unreadable chart index leaves the row visible. An unreadable identifier stays -1,
            // falls into the column branch and collapses the row to 0 px.
            if (row == -1)
            {
                return new GridLength(1, GridUnitType.Star);
            }

            // values[0] is the chart index and values[1] is the row or column identifier. For
            // example, identifier 103 with chart 4 gives star size, and column 2 with chart 6
            // gives 0 px.
            var isVisible = IsChartInRowOrColumn(row, column);

            if (isVisible)
            {
                return new GridLength(1, GridUnitType.Star);
            }

            return new GridLength(0, GridUnitType.Pixel);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines if a chart is visible based on its index and the row/column being viewed.
        /// When rowOrColumnIdentifier is >= 100: we're looking at a row, check if chartIndex is in that row.
        /// When rowOrColumnIdentifier < 100: we're looking at a column, check if chartIndex is in that column.
        /// </summary>
        private static bool IsChartInRowOrColumn(int chartIndex, int rowOrColumnIdentifier)
        {
            // Identifiers of 100 and above name rows and anything lower is a column number, so the
            // two ranges never overlap.
            if (rowOrColumnIdentifier >= Row0)
            {
                // We're looking at a ROW
                switch (rowOrColumnIdentifier)
                {
                    case Row0: return chartIndex == 0 || chartIndex == 1 || chartIndex == 2;
                    case Row1: return chartIndex == 3 || chartIndex == 4 || chartIndex == 5;
                    case Row2: return chartIndex == 6;
                    default: return false;
                }
            }
            else
            {
                // We're looking at a COLUMN
                switch (rowOrColumnIdentifier)
                {
                    case 0: return chartIndex == 0 || chartIndex == 3 || chartIndex == 6;
                    case 1: return chartIndex == 1 || chartIndex == 4;
                    case 2: return chartIndex == 2 || chartIndex == 5;
                    default: return false;
                }
            }
        }
    }
}
