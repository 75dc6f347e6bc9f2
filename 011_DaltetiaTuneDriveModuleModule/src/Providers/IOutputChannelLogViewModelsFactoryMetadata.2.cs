/*
 * Declares metadata for a log view model factory: supported model types, an interface number range
 * and a display order.
 */
using Daltetia.Host.Infrastructure.IoC;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public interface IOutputChannelLogViewModelsFactoryMetadata
    {
        SupportedModelTypes[] SupportedModels { get; }
        int MinInterfaceNo { get; }
        int MaxInterfaceNo { get; }
        int DisplayOrder { get; }
    }
}
