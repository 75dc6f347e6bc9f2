using Daltetia.Data;

namespace Daltetia.Device.Logs
{
    /// <summary>
    /// Builds the chart dependency of one log of an output channel; each export is named for the
    /// log it reads (e.g. "driver.current.log.provider").
    /// </summary>
    public interface IEntityLogDependencyFactory
    {
        ILogEntityDependency Create(IOutputDspModel channel);
    }
}
