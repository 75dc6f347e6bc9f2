/*
 * Serializable archive header record holding a name, creator details, machine details and a serial
 * number.
 */
using System;

namespace Daltetia.IO.File.Providers;

[Serializable]
public sealed class ArchiveInfoLiteDb
{
	public int Id { get; set; }

	public string Name { get; set; }

	public MachineInfo MachineInfo { get; set; }

	public CreatedByUserInfo CreatedByInfo { get; set; }

	public Guid SerialNo { get; set; }

	public ArchiveInfoLiteDb()
	{
		// Each new instance gets a fresh SerialNo and a snapshot of the current machine and
		// operating system.
		SerialNo = Guid.NewGuid();

		MachineInfo = new MachineInfo
		{
			MachineName = Environment.MachineName,
			UserDomainName = Environment.UserDomainName,
			Platform = Environment.OSVersion.Platform,
			Version = Environment.OSVersion.VersionString,
			ServicePack = Environment.OSVersion.ServicePack
		};
	}
}
