namespace Daltetia.IO
{
    /// <summary>
    /// How the adapter of an ObservedNetwork was identified. Unknown is the default value.
    /// </summary>
    public enum ObservedNetworkSource
    {
        Unknown,

        /// <summary>
        /// The adapter the discovery packet arrived on.
        /// </summary>
        Arrival,

        /// <summary>
        /// A local adapter whose subnet holds the device's address.
        /// </summary>
        SubnetFallback,

        /// <summary>
        /// The explorer's name for a device heard by discovery: the same value as Arrival.
        /// </summary>
        Discovery = Arrival
    }
}
