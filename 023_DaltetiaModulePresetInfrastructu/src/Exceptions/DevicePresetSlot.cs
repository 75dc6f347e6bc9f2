using System;
using Daltetia.Host.Infrastructure;

namespace Daltetia.ModulePreset.Infrastructure.Exceptions;

public static class DevicePresetSlot
{
	public const string EmptyName = "(Empty)";

	/// <summary>
	/// Preset will be considered empty/default if any of the following two conditions are true:
	/// 1. preset has a name of "(Empty)
	/// 2. preset has a contains 1 or fewer byte
	/// </summary>
	public static bool IsEmpty(DeviceDragDropPreset preset)
		=> (preset.PresetData?.Value?.Length ?? 0) <= 1 || preset.Name == EmptyName;

	/// <summary>
	/// Reports the innermost cause, but stops at an AggregateException holding more than one inner
	/// exception. With no inner exception, only the user-friendly message is returned.
	/// </summary>
	public static string DescribeError(DropCopyDevicePresetToFolderLevelException error)
	{
		var ex = error.InnerException;
		while (ex?.InnerException is not null
		       && ex is not AggregateException { InnerExceptions.Count: > 1 })
			ex = ex.InnerException;
		return ex is null
			? error.UserFriendlyMessage
			: $"{error.UserFriendlyMessage}: {ex.GetType().Name} - {ex.Message}";
	}
}
