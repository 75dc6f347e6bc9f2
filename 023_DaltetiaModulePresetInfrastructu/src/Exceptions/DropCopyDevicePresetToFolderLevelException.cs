/*
 * Exception for a failed drop-copy of a device preset onto a folder. UserFriendlyMessage starts as
 * the message passed in and can be replaced later. The parameterless constructor leaves it unset.
 */
using System;

namespace Daltetia.ModulePreset.Infrastructure.Exceptions;

public sealed class DropCopyDevicePresetToFolderLevelException : Exception
{
	public string UserFriendlyMessage { get; set; }

	public DropCopyDevicePresetToFolderLevelException(string message) : base(message) =>
		UserFriendlyMessage = message;

	public DropCopyDevicePresetToFolderLevelException(string message,  Exception innerException) :
		base(message, innerException) => UserFriendlyMessage = message;
	public DropCopyDevicePresetToFolderLevelException()
	{}
}
