/*
 * Combines the two values of a WPF multi-binding into one RenameRackLocationArgs object holding a
 * row and a new rack location string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.Cataloguing.Converters
{
    public sealed class RenameRackLocationArgs
    {
        public object Row { get; set; }
        public string NewRackLocation { get; set; }
    }

    internal sealed class RenameRackLocationParamConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type t, object p, CultureInfo c)
        {
            var args = new RenameRackLocationArgs();
            // Needs at least two values; a shorter array throws IndexOutOfRangeException.
            args.Row = values[0];
            // A non-string second value, such as an unset binding, becomes null instead of
            // throwing.
            args.NewRackLocation = values[1] as string;
            return args;
        }

        public object[] ConvertBack(object v, Type[] t, object p, CultureInfo c)
        {
            throw new NotSupportedException();
        }
    }
}
