using System;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Places a device at a position (1 to 99) in a rack, moving the devices already at and after
    /// that position in the same rack up by one so that positions stay unique. Refuses when the
    /// device has no rack entities or a move would pass 99.
    /// </summary>
    [Export(typeof(IRackPositionCoordinator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RackPositionCoordinator : IRackPositionCoordinator
    {
        private const int MaxPosition = 99;
        private readonly AttachedDeviceSupervisors _supervisors;

        [ImportingConstructor]
        public RackPositionCoordinator(AttachedDeviceSupervisors supervisors)
        {
            _supervisors = supervisors;
        }

        public bool TrySetRackPosition(IDevice device, string rackLocation, int targetPosition)
        {
            var layout = device?.Layout;
            if (layout?.RackLocation == null || layout.RackPosition == null || targetPosition < 1 || targetPosition > MaxPosition)
                return false;

            var others = new[] { _supervisors.Physical, _supervisors.Virtual }
                .Where(s => s != null)
                .SelectMany(s => s.DevicesCopy)
                .Where(d => !ReferenceEquals(d, device) && d.Layout?.RackLocation != null && d.Layout.RackPosition != null
                            && string.Equals(d.Layout.RackLocation.Value, rackLocation, StringComparison.OrdinalIgnoreCase))
                .Select(d => new { Device = d, Position = int.TryParse(d.Layout.RackPosition.Value, out var p) ? p : 0 })
                .ToList();

            // Only the run of occupied positions starting at the target has to move.
            var toMove = others.Where(o => o.Position >= targetPosition).OrderBy(o => o.Position).ToList();
            var next = targetPosition;
            var chain = toMove.TakeWhile(o => o.Position == next++).ToList();
            if (chain.Count > 0 && chain.Last().Position + 1 > MaxPosition)
                return false;

            foreach (var o in Enumerable.Reverse(chain))
                o.Device.Layout.RackPosition.Value = (o.Position + 1).ToString("D2");

            layout.RackLocation.Value = rackLocation;
            layout.RackPosition.Value = targetPosition.ToString("D2");
            return true;
        }
    }
}
