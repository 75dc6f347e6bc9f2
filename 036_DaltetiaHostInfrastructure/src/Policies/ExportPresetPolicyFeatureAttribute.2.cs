/*
 * Marks a class or method as a MEF export of the given contract and publishes the distinct set of
 * model types it supports as export metadata, so importers can filter exports on that metadata.
 */
namespace Daltetia.Host.Infrastructure.Policies
{
    using Daltetia.Host.Infrastructure.IoC;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    [DebuggerStepThrough]
    public sealed class ExportPresetPolicyFeatureAttribute : ExportAttribute, IPresetPolicyFeatureMetadata
    {
        public SupportedModelTypes[] SupportedModels { get; set; }

        public ExportPresetPolicyFeatureAttribute(Type contract, params SupportedModelTypes[] supportedModels) : base(contract)
        {
            if (supportedModels.Length == 0)
            {
                throw new ArgumentException();
            }

            // Duplicates are dropped, so (NSC24, NSC24, NSC48) is stored as [NSC24, NSC48]; an
            // empty list is rejected above.
            SupportedModels = supportedModels.Distinct().ToArray();
        }

        public override string ToString()
        {
            return $"Supported Models: {String.Join(",", SupportedModels)}";
        }
    }
}
