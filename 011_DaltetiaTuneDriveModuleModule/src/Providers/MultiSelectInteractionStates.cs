using System.Diagnostics.CodeAnalysis;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// Interaction states are plain int constants from 0 to 9 and must stay distinct; a new state
    /// needs an unused number. Disposing differs from Stopping by also disposing, and
    /// RegisteringEntities is the session-change case that involves registered entities.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S3427:Method overloads with default parameter values should not overlap", Justification = "<Pending>")]
    internal static class MultiSelectInteractionStates
    {
        /// <summary>
        /// Do nothing
        /// </summary>
        public const int Idle = 0;

        /// <summary>
        /// Data is being fetched from entity repository.
        /// </summary>
        public const int Starting = 1;

        /// <summary>
        /// Tearing down in progress
        /// </summary>
        public const int Stopping = 2;

        /// <summary>
        /// Monitoring selected entities in memory for changes
        /// </summary>
        public const int ObservingChanges = 3;

        /// <summary>
        /// Global change to the session
        /// </summary>
        public const int SessionChanged = 4;
        /// <summary>
        /// Overall hide changes
        /// </summary>
        public const int ApplyAll = 5;

        /// <summary>
        /// Change in progress of an individual channel's hide
        /// </summary>
        public const int HidesChanging = 6;

        /// <summary>
        /// Change in progress of an individual channel's value
        /// </summary>
        public const int ValueChanging = 7;

        /// <summary>
        /// Global change to the session and it involves one or more registered entities
        /// </summary>
        public const int RegisteringEntities = 8;

        /// <summary>
        /// Tearing down and disposing in progress
        /// </summary>
        public const int Disposing = 9;

      
    }
}
