/*
 * Async contract that applies session groups to a device from a byte array and can be cancelled
 * through a CancellationToken.
 */
using System.Threading;
using System.Threading.Tasks;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers.Groups;

public interface ISessionDeviceGroupsApplier {
    Task ApplySessionGroupsAsync(IDevice device, byte[] cloneMembership, CancellationToken ct);
}
