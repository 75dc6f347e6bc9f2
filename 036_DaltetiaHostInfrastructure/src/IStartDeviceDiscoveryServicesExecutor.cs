/*
 * Single-method contract with a parameterless Execute.
 */
namespace Daltetia.Host.Infrastructure;

public interface IStartDeviceDiscoveryServicesExecutor {
    void Execute();
}
