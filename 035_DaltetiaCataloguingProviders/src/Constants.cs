namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Defines frequently used constant.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The name of the session collection
        /// </summary>
        internal const string SessionCollectionName = "session";

        /// <summary>
        /// The name of the session device collection
        /// </summary>
        internal const string DeviceCollectionName = "sessionDevices";

        /// <summary>
        /// The session folder item
        /// </summary>
        internal const string SessionFolderItem = "Items";

        /// <summary>
        /// The session model item
        /// </summary>
        internal const string SessionModelItem = "Name";
    }
}
