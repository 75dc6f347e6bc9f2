using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Result of checking whether a folder may be added. The setters are internal, so only this
    /// assembly fills it in.
    /// </summary>
    public sealed class AddFolderPoliciesResult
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

    /// <summary>
    /// Result of checking whether a preset may be added. It has the same shape as the folder
    /// result, with internal setters.
    /// </summary>
    public sealed class AddPresetPoliciesResult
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
