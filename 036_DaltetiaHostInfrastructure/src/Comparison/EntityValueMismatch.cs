namespace Daltetia.Host.Infrastructure.Comparison
{
    /// <summary>
    /// At most one of ShowValueComparison and ShowBinaryDifference is true. Both are false once
    /// CustomMessage is non-empty.
    /// </summary>
    public sealed class EntityValueMismatch
    {
        
        public uint ObjectNumber { get; set; }

        
        public uint MethodNumber { get; set; }

        
        public ushort LayerNumber { get; set; }

        
        public object ExpectedValue { get; set; }

        
        public object ActualValue { get; set; }

        
        public string ExpectedValueDisplay { get; set; }

        
        public string ActualValueDisplay { get; set; }

        
        public string EntityDescription { get; set; }

        
        public string EntityTypeName { get; set; }

        
        /// <summary>
        /// When true, the UI shows a binary difference instead of the expected and actual display
        /// strings, unless a custom message overrides both.
        /// </summary>
        public bool IsBinaryData { get; set; }

        /// <summary>
        /// Gets or sets a custom message to display instead of value differences.
        /// </summary>
        
        public string CustomMessage { get; set; }

        /// <summary>
        /// Gets a value indicating whether this mismatch has a custom message.
        /// </summary>
        
        public bool HasCustomMessage => !string.IsNullOrEmpty(CustomMessage);

        /// <summary>
        /// Computed property: true if this is a regular value mismatch (text data, not binary, and no custom message).
        /// </summary>
        
        public bool ShowValueComparison => !IsBinaryData && !HasCustomMessage;

        /// <summary>
        /// Computed property: true if this is a binary data mismatch (and no custom message).
        /// </summary>
        
        public bool ShowBinaryDifference => IsBinaryData && !HasCustomMessage;
    }
}
