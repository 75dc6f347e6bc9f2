using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Policies
{
    /// <summary>
    /// Exports the member under the given contract with metadata.
    /// The current <see cref="SupportedModelTypes"/> are included in the metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Method,
        AllowMultiple = false)]
    [DebuggerStepThrough]
    public sealed class ExportPresetPolicyFeatureAttribute : ExportAttribute, IPresetPolicyFeatureMetadata
    {
        /// <summary>
        /// The supported <see cref="IDevice"/> types included in the export metadata.
        /// </summary>
        public SupportedModelTypes[] SupportedModels { get; set; }

        /// <summary>
        /// Constructor that specifies the contract and the current <see cref="SupportedModelTypes" /> to be included
        /// in the metadata.
        /// </summary>
        /// <param name="contract">
        /// The type that will be used to export this value. If the type specified is an interface or abstract class, this value
        /// can be used to substitute for concrete type. Otherwise, the type must be the compile-time type of the export member.
        /// </param>
        /// <param name="supportedModels">
        /// The current <see cref="SupportedModelTypes" /> for which this exported member is designed to support. Must have a length of 1+.
        /// </param>
        public ExportPresetPolicyFeatureAttribute(Type contract, params SupportedModelTypes[] supportedModels)
            : base(contract)
        {
            // An empty list would export a policy that matches no model, so at least one model is
            // required.
            if (supportedModels.Length == 0)
                throw new ArgumentException();

            // Duplicates are dropped and first-seen order is kept. For example, (NSC24, NSC46,
            // NSC24) is stored as (NSC24, NSC46).
            SupportedModels = supportedModels.Distinct()
                                             .ToArray();
        }

        /// <summary>
        /// ToString implementation for debugging purposes.
        /// </summary>
        public override string ToString()
        {
            // Enum names are joined with commas and no spaces, e.g. "Supported Models:
            // NSC24,NSC46".
            return "Supported Models: " + string.Join<SupportedModelTypes>(",", SupportedModels);
        }
    }
}
