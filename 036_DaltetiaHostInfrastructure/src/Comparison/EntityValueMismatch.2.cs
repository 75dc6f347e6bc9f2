namespace Daltetia.Host.Infrastructure.Comparison;

/// <summary>
/// Represents a single mismatch between expected and actual values for an entity.
/// </summary>
/// <remarks>
/// This class provides information about a specific mismatch during entity comparison,
/// including the values compared, identifying information, and context. Primary properties
/// support proper display in UI contexts.
///
/// A mismatch can be of several types:
/// - Binary data mismatch: Used when comparing binary data (compressed blobs, etc.)
/// - Class type mismatch: Used when entity types differ between configured and applied
/// - Value mismatch: Used when specific property values differ
/// - Custom message: Used for special cases like NOT FOUND entities
///
/// The UI layer should use these properties to determine how to display the information
/// to ensure consistent presentation.
/// </remarks>
public sealed class EntityValueMismatch
{
    /// <summary>
    /// Gets the session object number that identifies the master entity this value belongs to.
    /// </summary>
    public uint ObjectNumber { get; set; }
    
    /// <summary>
    /// Gets the session method number that identifies the specific entity type.
    /// </summary>
    public uint MethodNumber { get; set; }
    
    /// <summary>
    /// Gets the session layer number that identifies the preset layer containing this value.
    /// </summary>
    public ushort LayerNumber { get; set; }
    
    /// <summary>
    /// Gets the transformed value that was configured (e.g. in driver module).
    /// </summary>
    public object ExpectedValue { get; set; }
    
    /// <summary>
    /// Gets the transformed value that was found in the applied session.
    /// </summary>
    public object ActualValue { get; set; }
    
    /// <summary>
    /// Gets the display-friendly formatted version of the expected value.
    /// </summary>
    public string ExpectedValueDisplay { get; set; }
    
    /// <summary>
    /// Gets the display-friendly formatted version of the actual value.
    /// </summary>
    public string ActualValueDisplay { get; set; }

    /// <summary>
    /// Gets the description of the entity to which this mismatch applies.
    /// </summary>
    public string EntityDescription { get; set; }
    
    /// <summary>
    /// Gets the originating entity type name.
    /// </summary>
    public string EntityTypeName { get; set; }
    
    /// <summary>
    /// Gets a value indicating whether this mismatch involves binary data.
    /// </summary>
    public bool IsBinaryData { get; set; }
    
    /// <summary>
    /// Gets a custom message that might be shown to explain the value mismatch.
    /// </summary>
    public string CustomMessage { get; set; }
    
    /// <summary>
    /// Gets a value indicating whether this mismatch has a custom message.
    /// </summary>
    public bool HasCustomMessage => !string.IsNullOrEmpty(this.CustomMessage);
    
    /// <summary>
    /// Gets a value indicating whether this mismatch should display both expected and actual values.
    /// </summary>
    public bool ShowValueComparison => !this.IsBinaryData && !this.HasCustomMessage;
    
    /// <summary>
    /// Gets a value indicating whether this mismatch is a binary data comparison mismatch.
    /// </summary>
    public bool ShowBinaryDifference => this.IsBinaryData && !this.HasCustomMessage;
}
