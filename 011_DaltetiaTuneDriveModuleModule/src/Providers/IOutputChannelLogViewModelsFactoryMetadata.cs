/*
 * Describes a factory by its supported model types, a minimum and maximum interface number, and a
 * display order.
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
