#nullable enable

using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Base for the targets an import can aim at. The constructor is protected, so only subclasses
    /// can be created.
    /// </summary>
    public abstract class ImportIntentionBase
    {
        protected ImportIntentionBase()
        {
        }
    }

    public sealed class InsertIntoFolderTarget
        : ImportIntentionBase
    {
    }

    public sealed class InstallAsLibraryTarget
        : ImportIntentionBase
    { }

    /// <summary>
    /// Result of checking whether a folder conversion may go ahead. The setters are internal.
    /// </summary>
    public sealed class FolderConversionPoliciesResult
    {
        /// <summary>
        /// Returns a value indicating whether the import operation is allowed to commence.
        /// </summary>
        public bool IsNoViolations 
        {
            get; 
            internal set;
        }

        /// <summary>
        /// Returns collection of human readable strings describing the detected policy violations.
        /// </summary>
        public IReadOnlyList<string> PolicyViolations 
        { 
            get; 
            internal set; 
        }
    }
}
