/*
 * Contract trying to place a device at a target position in a rack location, returning success.
 */
namespace Daltetia.Host.Infrastructure;

using Daltetia.IO;

public interface IRackPositionCoordinator
{
    bool TrySetRackPosition(IDevice device, string rackLocation, int targetPosition);
}
