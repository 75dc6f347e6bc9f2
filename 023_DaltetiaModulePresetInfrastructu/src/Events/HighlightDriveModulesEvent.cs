/*
 * HighlightDriveModuleProfile holds an output channel count and a FIR flag that defaults to false.
 * It is the payload of the internal Prism event HighlightDriveModulesEvent.
 */
using Prism.Events;

namespace Daltetia.ModulePreset.Infrastructure.Events;

public sealed class HighlightDriveModuleProfile
{
	public int OutChannelCount { get; }
	public bool SupportFIR { get; }

	public HighlightDriveModuleProfile(int outChannelCount, bool supportFir = false)
	{
		OutChannelCount = outChannelCount;
		SupportFIR = supportFir;
	}
}

internal sealed class HighlightDriveModulesEvent : PubSubEvent<HighlightDriveModuleProfile>
{
}
