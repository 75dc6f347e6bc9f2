/*
 * Metadata that lists the supported model types for a preset policy.
 */
using Daltetia.Host.Infrastructure.IoC;

namespace Daltetia.Host.Infrastructure.Policies;

public interface IPresetPolicyFeatureMetadata {
    SupportedModelTypes[] SupportedModels { get; }
}
