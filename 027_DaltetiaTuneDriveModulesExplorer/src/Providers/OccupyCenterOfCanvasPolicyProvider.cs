/*
 * Computes the shift that centres existing content on the canvas. It takes module and group
 * positions that lie strictly inside the extent, skipping modules whose key starts with
 * "virtual/". It finds their bounding box and returns how far the box's midpoint must move to
 * reach the canvas midpoint. Each call is independent because the part is created NonShared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Session;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

[Export]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class OccupyCenterOfCanvasPolicyProvider
{
    private readonly IDriveModuleSessionInfoProvider _provider;
    private readonly IGroupSessionInfoProvider _groupProvider;
    private readonly ContentViewExtentProvider _extent;

    [ImportingConstructor]
    public OccupyCenterOfCanvasPolicyProvider(IDriveModuleSessionInfoProvider provider, IGroupSessionInfoProvider groupProvider, ContentViewExtentProvider extent)
    {
        _provider = provider;
        _groupProvider = groupProvider;
        _extent = extent;
    }

    public MidpointTranslation Execute()
    {
        // The TryFetch result is not checked, and modules is used as returned.
        _provider.TryFetch(out var modules);
        var groups = _groupProvider.Fetch();
        var modulesList = modules.Where(info => !info.Key.StartsWith("virtual/")).ToList();
        var positionList = new List<PositionInfo>();
        foreach (var info in modulesList)
        {
            // A position on or beyond any edge, including 0, is left out of the bounding box.
            if (info.X > 0 && info.X < _extent.Width && info.Y > 0 && info.Y < _extent.Height)
            {
                positionList.Add(new PositionInfo() { X = info.X, Y = info.Y });
            }
        }
        foreach (var info in groups)
        {
            if (info.X > 0 && info.X < _extent.Width && info.Y > 0 && info.Y < _extent.Height)
            {
                positionList.Add(new PositionInfo() { X = info.X, Y = info.Y });
            }
        }
        // If no position is inside the extent, both translations stay 0.
        if (!positionList.Any())
            return new MidpointTranslation();
        var minX = positionList.Min(p => p.X);
        var maxX = positionList.Max(p => p.X);
        var minY = positionList.Min(p => p.Y);
        var maxY = positionList.Max(p => p.Y);
        double xTransition = 0d;
        double yTransition = 0d;
        // Width 50000 with X from 10000 to 20000 gives a midpoint of 15000. That yields (15000 -
        // 25000) * -1 = 10000, a shift to the right. If the condition fails, the X shift stays 0.
        if (maxX != double.MinValue && minX != double.MaxValue && minX + maxX != 0)
        {
            xTransition = ((minX + ((maxX - minX) / 2d)) - ((double)_extent.Width / 2)) * -1d;
        }
        // Height 25000 with Y from 5000 to 7000 gives a midpoint of 6000 and a shift of (6000 -
        // 12500) * -1 = 6500.
        if (maxY != double.MinValue && minY != double.MaxValue && minY + maxY != 0)
        {
            yTransition = ((minY + ((maxY - minY) / 2d)) - ((double)_extent.Height / 2)) * -1d;
        }
        return new MidpointTranslation()
        {
            XTransition = xTransition,
            YTransition = yTransition
        };
    }

    private sealed class PositionInfo
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Shift to add to every position. The setters are internal, so only this assembly fills it in.
    /// </summary>
    internal sealed class MidpointTranslation
    {
        public double XTransition { get; internal set; }

        public double YTransition { get; internal set; }
    }
}
