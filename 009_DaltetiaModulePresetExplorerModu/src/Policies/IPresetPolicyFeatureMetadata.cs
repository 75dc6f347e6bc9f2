namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
    using Daltetia.Host.Infrastructure.IoC;

    /// <summary>
    /// Metadata interface
    /// </summary>
    public interface IPresetPolicyFeatureMetadata
    {
        /// <summary>
        /// Gets the supported models.
        /// </summary>
        /// <value>
        /// The supported models.
        /// </value>
        SupportedModelTypes[] SupportedModels { get; }
    }
}
