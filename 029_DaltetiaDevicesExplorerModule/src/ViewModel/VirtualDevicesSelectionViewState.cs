namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    /// <summary>
    /// Describes the current state of the virtual device selection tree.
    /// </summary>
    public enum VirtualDevicesSelectionViewState
    {
        /// <summary>
        /// The tree can operate normally.
        /// </summary>
        ItemsFound,

        /// <summary>
        /// No items are available to show in the tree.
        /// </summary>
        NoItemsFound,

        /// <summary>
        /// The device list is currently being generated.
        /// </summary>
        Busy
    }
}
