namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Daltetia.Host.Infrastructure.IoC;

    /// <summary>
    /// Used to describe the module policy exports for preset generation.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.DebuggerStepThrough]
    public sealed class ExportPresetPolicyFeatureAttribute : ExportAttribute, IPresetPolicyFeatureMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportPresetPolicyFeatureAttribute"/> class. 
        /// </summary>
        /// <param name="contract">The contract.</param>
        /// <param name="supportedModels">The supported models.</param>
        public ExportPresetPolicyFeatureAttribute(Type contract, params SupportedModelTypes[] supportedModels)
            : base(contract)
        {
            // An empty list is rejected, so every export names at least one model and a lookup by
            // model can match it.
            if (supportedModels.Length == 0)
                throw new ArgumentException();
            // Duplicates are dropped, so repeating a model in the attribute does not repeat it in
            // the metadata.
            this.SupportedModels = supportedModels.Distinct().ToArray();
        }

        /// <summary>
        /// Gets the supported models.
        /// </summary>
        /// <value>
        /// The supported models.
        /// </value>
        public SupportedModelTypes[] SupportedModels { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Joins the model values with commas, for example "Supported Models: 1,2".
            return "Supported Models: " + string.Join(",", this.SupportedModels);
        }
    }
}
