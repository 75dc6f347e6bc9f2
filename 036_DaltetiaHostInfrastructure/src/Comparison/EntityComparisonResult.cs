namespace Daltetia.Host.Infrastructure.Comparison;

using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Host.Infrastructure.Comparison;

/// <summary>
/// Represents the result of comparing two sets of entities (e.g., configured vs. applied).
/// </summary>
/// <remarks>
/// This class encapsulates:
/// - Whether the entities are identical
/// - Details about any differences found
/// - Status information about the comparison process
///
/// The class includes both actual and display versions of the mismatches:
/// - Mismatches: The raw mismatches from the actual comparison
/// - DisplayMismatches: Filtered mismatches intended for UI display
///
/// The display version typically filters out mismatches that are considered irrelevant or benign.
/// </remarks>
public sealed class EntityComparisonResult
{
    /// <summary>
    /// Creates a new entity comparison result.
    /// </summary>
    /// <param name="status">The result status code.</param>
    /// <param name="statusMessage">Optional status message explaining the result (e.g., for error states).</param>
    /// <param name="mismatches">Collection of mismatches found during comparison.</param>
    /// <param name="displayMismatches">Filtered mismatches for UI display. If null, mismatches will be used.</param>
    /// <param name="totalEntitiesCompared">Total number of entities that were compared.</param>
    /// <param name="isDisconnected">Whether the comparison was aborted due to loss of connection.</param>
    /// <param name="comparisonTime">When this comparison was performed.</param>
    public EntityComparisonResult(
        ComparisonStatus status,
        string statusMessage      = null,
        IReadOnlyList<EntityValueMismatch> mismatches     = null,
        IReadOnlyList<EntityValueMismatch> displayMismatches = null,
        int totalEntitiesCompared = 0,
        bool isDisconnected       = false,
        DateTime? comparisonTime   = null)
    {
        // Null mismatch lists become empty arrays, so Mismatches is never null after construction.
        this.Status               = status;
        this.StatusMessage        = statusMessage;
        this.Mismatches           = mismatches ?? Array.Empty<EntityValueMismatch>();
        // Display falls back to the same list, so without a filter the UI shows every mismatch.
        this.DisplayMismatches    = displayMismatches ?? this.Mismatches; // Use mismatches if display not specified
        this.TotalEntitiesCompared = totalEntitiesCompared;
        this.IsDisconnected       = isDisconnected;
        // Stored in UTC when not given; With keeps this time instead of restamping it.
        this.ComparisonTime       = comparisonTime ?? DateTime.UtcNow;
    }

    /// <summary>
    /// Gets whether the entities match completely.
    /// </summary>
    public bool IsMatch => !this.Mismatches.Any();

    /// <summary>
    /// Gets the status of the comparison operation.
    /// </summary>
    public ComparisonStatus Status { get; }

    /// <summary>
    /// Gets a status message describing the comparison result, especially useful for failure states.
    /// </summary>
    public string StatusMessage { get; }

    /// <summary>
    /// Gets the list of all actual mismatches found during comparison.
    /// </summary>
    public IReadOnlyList<EntityValueMismatch> Mismatches { get; }

    /// <summary>
    /// Gets the list of mismatches suitable for display in the UI.
    /// This may be filtered to exclude certain types of mismatches that are not meaningful to users.
    /// </summary>
    public IReadOnlyList<EntityValueMismatch> DisplayMismatches { get; }

    /// <summary>
    /// Gets the total number of entities that were compared.
    /// </summary>
    public int TotalEntitiesCompared { get; }

    /// <summary>
    /// Gets the count of display mismatches.
    /// </summary>
    public int MismatchCount => this.DisplayMismatches?.Count ?? this.Mismatches?.Count ?? 0;
    
    /// <summary>
    /// Gets whether the comparison was aborted due to lost connection.
    /// </summary>
    public bool IsDisconnected { get; }

    /// <summary>
    /// Gets the time when this comparison was performed.
    /// </summary>
    public DateTime ComparisonTime { get; }
    
    /// <summary>
    /// Creates a new result with updated properties.
    /// </summary>
    /// <param name="status">The new status, or null to keep the current one.</param>
    /// <param name="statusMessage">The new status message, or null to keep the current one.</param>
    /// <param name="isDisconnected">The new disconnected state, or null to keep the current one.</param>
    /// <returns>A new <see cref="EntityComparisonResult"/> with the updated properties.</returns>
    public EntityComparisonResult With(
        ComparisonStatus?     status         = null,
        string?               statusMessage  = null,
        bool?                 isDisconnected = null)
    {
        // Only status, message and disconnect state change; mismatches, counts and time are
        // carried over. Passing null keeps the current value, so a status message can never be
        // cleared to null this way. IsMatch reads the raw Mismatches, while MismatchCount reads
        // DisplayMismatches, so a result can have a nonzero raw count yet show zero in the UI once
        // filtered.
        return new EntityComparisonResult(
            status ?? this.Status,
            statusMessage ?? this.StatusMessage,
            this.Mismatches,
            this.DisplayMismatches,
            this.TotalEntitiesCompared,
            isDisconnected ?? this.IsDisconnected,
            this.ComparisonTime);
    }
}
