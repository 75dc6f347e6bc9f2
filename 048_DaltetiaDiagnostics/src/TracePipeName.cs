namespace Daltetia.Diagnostics
{
    /// <summary>
    /// Represents the name of pipes.
    /// </summary>
    public static class TracePipeName
    {
        /// <summary>
        /// The message trace received event name.
        /// </summary>
        public const string GarsanixBlobMessageReceived = "garsanix.blob.msg.rcvd";

        /// <summary>
        /// The message trace received event name.
        /// </summary>
        public const string GarsanixScalarMessageReceived = "garsanix.scalar.msg.rcvd";
    }
}
