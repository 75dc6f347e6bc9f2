/*
 * Fixed 50000 by 25000 canvas extent, exported as one shared MEF instance, with half sizes for
 * centring calculations.
 */
using System.ComponentModel.Composition;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

[Export]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class ContentViewExtentProvider
{
    public int Width => 50000;

    public int Height => 25000;

    public int HalfWidth => Width / 2;

    public int HalfHeight => Height / 2;
}
