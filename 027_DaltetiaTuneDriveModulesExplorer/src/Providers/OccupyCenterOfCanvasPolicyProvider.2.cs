using Daltetia.Session;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers {

    /// <summary>
    /// The <see cref="OccupyCenterOfCanvasPolicyProvider"/> class is used to govern the way in which the explorer canvas will translate objects in the content box to center them
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class OccupyCenterOfCanvasPolicyProvider {

        /// <summary>
        /// Represents a set of coordinates that will be used to automatically calculate and center the content box display
        /// </summary>
        internal sealed class MidpointTranslation {

            /// <summary>
            /// The X dimensional transition provided to estimate the "center"
            /// </summary>
            public double XTransition { get; internal set; }

            /// <summary>
            /// The Y dimensional transition provided to estimate the "center"
            /// </summary>
            public double YTransition { get; internal set; }
        }

        private sealed class PositionInfo {
            public double X { get; set; }
            public double Y { get; set; }
        }

        private readonly IDriveModuleSessionInfoProvider _provider;

        private readonly IGroupSessionInfoProvider _groupProvider;

        private readonly ContentViewExtentProvider _extent;

        /// <summary>
        /// Provide an instance of <see cref="OccupyCenterOfCanvasPolicyProvider"/>
        /// </summary>
        /// <param name="provider">the <see cref="IDriveModuleSessionInfoProvider"/> that provides access to the DriveModulesSessionInfo collection</param>
        /// <param name="extent">An instance of <see cref="ContentViewExtentProvider"/> that provides access to the extent configuration of the content box</param>
        /// <param name="groupProvider">An instance of <see cref="IGroupSessionInfoProvider"/></param>
        [ImportingConstructor]
        public OccupyCenterOfCanvasPolicyProvider(
            IDriveModuleSessionInfoProvider provider,
            IGroupSessionInfoProvider groupProvider,
            ContentViewExtentProvider extent ) {

            _provider = provider;
            _groupProvider = groupProvider;
            _extent = extent;
            
        }

        /// <summary>
        /// Returns an instance of <see cref="MidpointTranslation"/> which is a set of canvas translations to properly position the content box
        /// </summary>
        public MidpointTranslation Execute() {
            // The TryFetch result is not checked, so the out value is used as it was set.
            _provider.TryFetch(out var driveModuleSessionInfos);
            var groupSessionInfos = _groupProvider.Fetch();

            // Keys starting with "virtual/" are left out, so virtual modules never shift the
            // centre.
            var positionsDriveInfos = driveModuleSessionInfos
                .Where(info => !info.Key.StartsWith("virtual/"))
                .ToList();

            // Collect X,Y from all meaningful objects
            var positions = new List<PositionInfo>();
            // Only points strictly inside the canvas count; a zero coordinate is taken as unplaced
            // and skipped.
            foreach (var info in positionsDriveInfos) {
                if (  info.X > 0
                   && info.X < _extent.Width
                   && info.Y > 0
                   && info.Y < _extent.Height
                )
                {
                    positions.Add(new PositionInfo { X = info.X, Y = info.Y });
                }
            }

            foreach (var groupInfo in groupSessionInfos) {
                if (  groupInfo.X > 0 
                   && groupInfo.X < _extent.Width
                   && groupInfo.Y > 0 
                   && groupInfo.Y < _extent.Height) 
                {
                    positions.Add(new PositionInfo { X = groupInfo.X, Y = groupInfo.Y});
                }
            }

            // With nothing placed both translations stay zero.
            if (!positions.Any()) {
                return new MidpointTranslation();
            }

            var minX = positions.Min(p => p.X);
            var maxX = positions.Max(p => p.X);
            var minY = positions.Min(p => p.Y);
            var maxY = positions.Max(p => p.Y);
            double xTransition = 0;
            double yTransition = 0;

            // The bounds check cannot fail once positions is not empty, and the sum check only
            // skips when minX + maxX is zero.
            if (maxX != double.MinValue && minX != double.MaxValue && minX + maxX != 0) {
                // Moves the midpoint of the bounding box onto the canvas centre. Example: minX
                // 20000, maxX 30000 gives 20000 + 5000 - 25000 = 0; minX 10000, maxX 12000 gives
                // 11000 - 25000 = -14000, so the translation is +14000.
                xTransition = (minX + (maxX - minX) / 2 - (_extent.Width / 2)) * -1;
            }

            if (maxY != double.MinValue && minY != double.MaxValue && minY + maxY != 0) {
                // Same in Y against half of 25000; minY 1000, maxY 3000 gives 2000 - 12500 =
                // -10500, so the translation is +10500.
                yTransition = (minY + (maxY - minY) / 2 - (_extent.Height / 2)) * -1;
            }

            return new MidpointTranslation {
                XTransition = xTransition,
                YTransition = yTransition
            };

        }
    }
}
