using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers {

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // Note: this configuration are settings *not* intended to be exposed to the editor as a configurable setting, this should remain hard-coded singleton within the system.
    internal sealed class ContentViewExtentProvider {

        [ExcludeFromCodeCoverage]
        public int Width => 50000;

        [ExcludeFromCodeCoverage]
        public int Height => 25000;

        [ExcludeFromCodeCoverage]
        public int HalfWidth => Width / 2;

        [ExcludeFromCodeCoverage]
        public int HalfHeight => Height / 2;
    }
}
