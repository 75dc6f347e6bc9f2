namespace Daltetia.Groups.Core;

/// <summary>Per-pass execution result: whether every executed intent was
/// confirmed (Pending = could not confirm, so the pass is retried).</summary>
public enum ExecutionOutcome
{
    /// <summary>
    /// Every executed intent was confirmed.
    /// </summary>
    Applied,
    Pending,
    Failed,
    /// <summary>No reachable device (or no intents): nothing happened.</summary>
    Nothing,
}
