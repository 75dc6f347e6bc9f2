/*
 * Packs two bound values, a view group and a new name, into one rename argument object; converting
 * back is not supported.
 */
using System;
using System.Windows.Data;

namespace Daltetia.Devices.Explorer.Module.Converters
{
    internal sealed class RenameRackLocationParamConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type t, object p, System.Globalization.CultureInfo c)
        {
            var args = new RenameRackLocationArgs();
            // A value of the wrong type leaves that property null instead of throwing.
            args.Group = values[0] as System.Windows.Data.CollectionViewGroup;
            args.NewName = values[1] as string;
            return args;
        }

        public object[] ConvertBack(object v, Type[] t, object p, System.Globalization.CultureInfo c)
            => throw new NotSupportedException();
    }
}
