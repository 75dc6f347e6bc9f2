/*
 * Multi-binding converter that gives Visible only when the second value is boolean true and the
 * first value is non-null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.ModulePreset.Infrastructure.Converters;

public sealed class DeviceModulesVisibilityConverter : IMultiValueConverter
{
	public object Convert(
		object[]? values,
		Type targetType,
		object? parameter,
		CultureInfo culture)
	{
		// Examples: [obj, true] gives Visible. [obj, false], [obj, "true"] or [null, true] give
		// Collapsed, as does any array with fewer than two values.
		if (values is null || values.Length < 2) return Visibility.Collapsed;
		var usersPresetLibAssociation = values[0];
		if (values[1] is not bool ndetv || !ndetv) return Visibility.Collapsed;
		return usersPresetLibAssociation is not null ? Visibility.Visible : Visibility.Collapsed;
	}

	public object[] ConvertBack(
		object? value,
		Type[] targetTypes,
		object? parameter,
		CultureInfo culture)
	{
		// One-way only; converting back always throws.
		throw new NotSupportedException();
	}
}
