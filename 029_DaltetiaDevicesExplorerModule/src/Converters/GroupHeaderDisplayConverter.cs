/*
 * Turns a group from a grouped collection view into header text, preferring the rack location
 * display name of the first device view model in the group and otherwise falling back to the
 * group's own name.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Daltetia.Devices.Explorer.Module.ViewModel;

namespace Daltetia.Devices.Explorer.Module.Converters
{
    public sealed class GroupHeaderDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a group yields an empty header instead of an error.
            if (!(value is CollectionViewGroup grp))
                return string.Empty;

            // pick up the RackLocationDisplayName from any item in the group
            if (grp.Items.OfType<DeviceViewModelBase>().FirstOrDefault() is DeviceViewModelBase vm &&
                !string.IsNullOrWhiteSpace(vm.RackLocationDisplayName))
                return vm.RackLocationDisplayName;


            // fallback
            return grp.Name?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => Binding.DoNothing;
    }
}
