/*
 * Contract with a single Execute method that starts device discovery services.
 */
namespace Daltetia.Host.Infrastructure;

public interface IStartDeviceDiscoveryServicesExecutor
{
    void Execute();
}
