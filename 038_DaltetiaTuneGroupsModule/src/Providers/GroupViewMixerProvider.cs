/*
 * Converts WPF colours to hue, saturation and lightness, and caches for each group model the pair
 * of membership and colour-picker view models built for it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Groups.Module.ViewModel;
using Prism.Mvvm;

namespace Daltetia.Tune.Groups.Module.Providers;

/// <summary>
/// Hue in whole degrees from 0 to 359; saturation and lightness as fractions from 0 to 1.
/// </summary>
public struct HSL(int h, float s, float l)
{
    public int H { get; private set; } = h;
    public float S { get; private set; } = s;
    public float L { get; private set; } = l;

    /// <summary>
    /// Compares fields exactly, including exact float equality.
    /// </summary>
    public bool Equals(HSL hsl)
    {
        return H == hsl.H && S == hsl.S && L == hsl.L;
    }

    /// <summary>
    /// Pure blue (0, 0, 255) gives max 1, min 0 and delta 1, so L = 0.5 and S = 1 / 1 = 1; blue is
    /// the maximum, so h = 2/3 and H = 240.
    /// </summary>
    public static HSL FromColor(System.Windows.Media.Color color)
    {
        HSL hsl = default;
        var r = color.R / 255f;
        var g = color.G / 255f;
        var b = color.B / 255f;

        var min = System.Math.Min(System.Math.Min(r, g), b);
        var max = System.Math.Max(System.Math.Max(r, g), b);
        var delta = max - min;

        hsl.L = (max + min) / 2f;

        if (delta == 0)
        {
            hsl.H = 0;
            hsl.S = 0f;
        }
        else
        {

            // Saturation
            hsl.S = hsl.L <= 0.5 ? delta / (max + min) : delta / (2f - max - min);

            // Hue
            float h;
            // Each branch puts the hue within a sixth of the circle on either side of the dominant
            // channel's base of 0, 1/3 or 2/3.
            if (r == max)
            {
                h = (g - b) / 6f / delta;
            }
            else if (g == max)
            {
                h = 1f / 3f + (b - r) / 6f / delta;
            }
            else
            {
                h = 2f / 3f + (r - g) / 6f / delta;
            }

            if (h < 0f) h += 1f;
            if (h > 1f) h -= 1f;

            // Truncated, not rounded.
            hsl.H = (int)(h * 360f);
        }

        return hsl;
    }

}

[Export(typeof(GroupViewModelProvider)), PartCreationPolicy(CreationPolicy.Shared)]
public sealed class GroupViewModelProvider : BindableBase
{
    private readonly ConcurrentDictionary<GroupModel, Tuple<GroupMembershipViewModel, GroupColourPickerViewModel>> _groups;

    public GroupViewModelProvider()
    {
        _groups = new ConcurrentDictionary<GroupModel, Tuple<GroupMembershipViewModel, GroupColourPickerViewModel>>();
    }

    public Tuple<GroupMembershipViewModel, GroupColourPickerViewModel> Get(GroupModel groupModel,
        DriveModulesObserverProvider modulesObserver, ExportFactory<IInputChannelTitleObserver> titleObserverFactory, ReadOnlyObservableCollection<ViewModel.ColorInfo> filterableColors)
    {
        // Returns the cached pair for the group. The first request builds both view models from
        // the given arguments and caches them, and later calls ignore those arguments.
        if (_groups.TryGetValue(groupModel, out var d))
            return d;

        var groupMembersVm = new GroupMembershipViewModel(groupModel, modulesObserver, titleObserverFactory);
        var groupColourVm = new GroupColourPickerViewModel(groupModel, filterableColors);

        var wrapper = Tuple.Create(groupMembersVm, groupColourVm);

        _groups[groupModel] = wrapper;
        return wrapper;
    }
}
