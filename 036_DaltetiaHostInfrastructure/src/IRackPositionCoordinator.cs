using Daltetia.IO;

namespace Daltetia.Host.Infrastructure;

/// <summary>
/// A Try-style call, so callers must check the bool result.
/// </summary>
public interface IRackPositionCoordinator {

    /// <param name="rackLocation">The new rack location to set for this device</param>
    /// <param name="targetPosition">The new rack position to set for this device</param>
    bool TrySetRackPosition(IDevice device, string rackLocation, int targetPosition);
}
