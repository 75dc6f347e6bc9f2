/*
 * Virtual device list item that adds nothing to its base; its distinct type lets the selection
 * view model pick out debug entries.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Session;

namespace Daltetia.Devices.Explorer.Module.Providers
{
	/// <summary>
	/// Specializes in wrapping up session info.
	/// </summary>
	internal sealed class DebugVirtualDeviceInfo : VirtualDeviceInfoBase
	{
		/// <summary>
		/// Passes the configuration state and session provider to the base unchanged.
		/// </summary>
		public DebugVirtualDeviceInfo(IVirtualDeviceConfigurationState sessionInfo, IVirtualDeviceConfigurationSessionProvider session) : base(sessionInfo, session)
		{
		}
	}
}
