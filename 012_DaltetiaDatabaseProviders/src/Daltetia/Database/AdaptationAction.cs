namespace Daltetia.Database
{
    /// <summary>
    /// What an update log entry records about its step.
    /// </summary>
    public enum AdaptationAction
    {
        /// <summary>The step was applied.</summary>
        Apply,
    }
}
