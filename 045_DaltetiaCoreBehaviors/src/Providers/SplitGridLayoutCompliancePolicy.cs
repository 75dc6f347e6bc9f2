/*
 * Checks whether a grid is shaped for splitter resizing and adds a message line for every rule it
 * breaks. The grid needs row or column definitions, and each axis that has definitions needs at
 * least three of them. At least one splitter must be present, and no splitter may sit in the first
 * or last row or column of an axis that has definitions. The method returns true only when no
 * message was written, and hands all messages back through errors.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Daltetia.Core;
using System.Collections.Generic;

namespace Daltetia.Core.Behaviors.Providers
{
    internal sealed class SplitGridLayoutCompliancePolicy
    {
        public bool IsCompliant(Grid grid, IDictionary<GridSplitter, GridSplitterInfo> gridSplitters, out string errors)
        {
            var errorsSb = new StringBuilder();
            var hasRows = grid.RowDefinitions.Any();
            var hasCols = grid.ColumnDefinitions.Any();
            if (!hasRows && !hasCols)
            {
                errorsSb.AppendLine($"Expecting {typeof(ColumnDefinition).FullName} or {typeof(RowDefinition).FullName} on {typeof(Grid).FullName}");
            }

            // These checks are skipped for a grid with no definitions, which has already been
            // reported above.
            if (hasRows || hasCols)
            {
                if (hasRows && grid.RowDefinitions.Count < 3)
                {
                    errorsSb.AppendLine($"Expecting at least 3 {typeof(RowDefinition).FullName} on {typeof(Grid).FullName}");
                }

                if (hasCols && grid.ColumnDefinitions.Count < 3)
                {
                    errorsSb.AppendLine($"Expecting at least 3 {typeof(ColumnDefinition).FullName} on {typeof(Grid).FullName}");
                }

                if (!gridSplitters.Any())
                {
                    errorsSb.AppendLine($"Expecting more than one {typeof(GridSplitter).FullName}");
                }

                if(hasRows)
                {
                    var lastIndex = grid.RowDefinitions.Count- 1;
                    // With 3 rows lastIndex is 2, so a splitter in row 0 or 2 is reported and only
                    // row 1 passes; every splitter is tested, including one meant for columns.
                    if (gridSplitters.Values.Any(i => i.Row == 0 || i.Row == lastIndex))
                    {
                        errorsSb.AppendLine($"Expecting {typeof(GridSplitter).FullName} to be between 2 rows");
                    }
                }

                if (hasCols)
                {
                    var lastIndex = grid.ColumnDefinitions.Count - 1;
                    if (gridSplitters.Values.Any(i => i.Col == 0 || i.Col == lastIndex))
                    {
                        errorsSb.AppendLine($"Expecting {typeof(GridSplitter).FullName} to be between 2 columns");
                    }
                }
            }

            errors = errorsSb.ToString();
            return errorsSb.Length == 0;
        }

        public SplitGridLayoutCompliancePolicy()
        {
        }
    }
}
