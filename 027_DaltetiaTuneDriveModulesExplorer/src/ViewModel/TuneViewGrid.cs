/*
 * Grid metrics for the tune view. Cell sizes come from the current session configuration when it
 * gives a positive value and otherwise from the defaults. Snap steps are one twelfth of a cell.
 * With the default width of 142.595, a snap step is about 11.883, and the group icon height is
 * 137.235 / 2 = 68.6175.
 */
using Daltetia.Session;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

internal static class TuneViewGrid
{
    public const double CellWidth = 142.595;
    public const double CellHeight = 137.235;

    public const double SnapDivision = 12d;

    public const double BorderOffset = -3d;

    public static double EffectiveCellWidth => CurrentSessionConfiguration.TuneViewGridCellWidth > 0d
        ? CurrentSessionConfiguration.TuneViewGridCellWidth
        : CellWidth;

    public static double EffectiveCellHeight => CurrentSessionConfiguration.TuneViewGridCellHeight > 0d
        ? CurrentSessionConfiguration.TuneViewGridCellHeight
        : CellHeight;

    public static double GroupIconHeight => EffectiveCellHeight / 2;

    public static double SnapCellWidth => EffectiveCellWidth / SnapDivision;

    public static double SnapCellHeight => EffectiveCellHeight / SnapDivision;

}
