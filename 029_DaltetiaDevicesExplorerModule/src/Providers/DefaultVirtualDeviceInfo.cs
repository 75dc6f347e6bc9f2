/*
 * Default virtual device list item with no members of its own; only its type sets it apart from
 * the debug variant.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Branding;
using Daltetia.Session;

namespace Daltetia.Devices.Explorer.Module.Providers
{
	/// <summary>
	/// The default virtual device list item. <see cref="VirtualDeviceInfoBase"/>
	/// </summary>
	internal sealed class DefaultVirtualDeviceInfo : VirtualDeviceInfoBase
	{
		/// <summary>
		/// Hands both arguments to the base constructor without checks or changes.
		/// </summary>
		public DefaultVirtualDeviceInfo(IVirtualDeviceConfigurationState sessionInfo, IVirtualDeviceConfigurationSessionProvider session) : base(sessionInfo, session)
		{
		}
	}
}
