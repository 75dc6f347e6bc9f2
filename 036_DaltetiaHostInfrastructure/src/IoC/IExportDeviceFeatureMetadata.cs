/*
 * Metadata contract for exported device features: the supported models, a minimum and maximum
 * interface number, the display order, and the Dante support.
 */
namespace Daltetia.Host.Infrastructure.IoC;

public interface IExportDeviceFeatureMetadata {
    SupportedModelTypes[] SupportedModels { get; }
    int MinInterfaceNo { get; }
    int MaxInterfaceNo { get; }
    int DisplayOrder { get; }
    DanteSupport DanteSupport { get; }
}
