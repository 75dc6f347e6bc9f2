/*
 * Metadata for exported limiter features: supported models, an interface number range, display
 * order and limiter archetype.
 */
namespace Daltetia.Host.Infrastructure.IoC;

public interface IExportDeviceLimiterFeatureMetadata
{
    SupportedModelTypes[] SupportedModels { get; }
    int MinInterfaceNo { get; }
    int MaxInterfaceNo { get; }
    int DisplayOrder { get; }
    LimiterArchetype Type { get; }
}
