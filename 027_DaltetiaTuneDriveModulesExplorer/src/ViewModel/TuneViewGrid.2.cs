using System.Diagnostics.CodeAnalysis;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel {

    /// <summary>
    /// Grid sizes for the tune view; a positive session value overrides the built-in cell size,
    /// while zero or a negative value falls back to the constant.
    /// </summary>
    internal static class TuneViewGrid {

        /// <summary>
        /// Width of grid cell
        /// </summary>
        public const double CellWidth = 142.595;

        /// <summary>
        /// Height of grid cell
        /// </summary>
        public const double CellHeight = 137.235;

        /// <summary>
        /// Number of segments per CellHeight / CellWidth
        /// </summary>
        public const double SnapDivision = 12d;

        /// <summary>
        /// Border around groups - not used for any calculations, but exposed here to make it easier to visualize drag and drop placement when banding is being used
        /// </summary>
        public const double BorderOffset = -3d;

        [ExcludeFromCodeCoverage]
        public static double EffectiveCellWidth {
            get => Session.CurrentSessionConfiguration.TuneViewGridCellWidth > 0 ? Session.CurrentSessionConfiguration.TuneViewGridCellWidth : CellWidth;
        }

        [ExcludeFromCodeCoverage]
        public static double EffectiveCellHeight {
            get => Session.CurrentSessionConfiguration.TuneViewGridCellHeight > 0 ? Session.CurrentSessionConfiguration.TuneViewGridCellHeight : CellHeight;
        }

        /// <summary>
        /// Half of the effective grid cell height
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static double GroupIconHeight {
            get => EffectiveCellHeight / 2d;
        }

        /// <summary>
        /// The Snap cell width is the effective cell width / the configured SnapDivision
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static double SnapCellWidth {
            // With the default width, 142.595 / 12 gives a snap step of about 11.883.
            get => EffectiveCellWidth / SnapDivision;
        }

        /// <summary>
        /// The Snap cell height is the effective cell height / the configured SnapDivision
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static double SnapCellHeight {
            // With the default height, 137.235 / 12 gives a snap step of about 11.436.
            get => EffectiveCellHeight / SnapDivision;
        }
    }

}
