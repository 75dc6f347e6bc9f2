namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
	/// <summary>The state a device is shown in by the explorer.</summary>
	public enum DeviceViewState
	{
		/// <summary>
		/// Busy comes first, so it is the default value of an unset field.
		/// </summary>
		Busy,
		Ready,
		Synchronising,
		Unavailable,
		RequiresFirmwareUpdate,
	}
}
