/*
 * Metadata for exported device features: supported models, an interface number range, display
 * order and Dante support.
 */
namespace Daltetia.Host.Infrastructure.IoC;

public interface IExportDeviceFeatureMetadata
{
    SupportedModelTypes[] SupportedModels { get; }
    int MinInterfaceNo { get; }
    int MaxInterfaceNo { get; }
    int DisplayOrder { get; }
    DanteSupport DanteSupport { get; }
}
