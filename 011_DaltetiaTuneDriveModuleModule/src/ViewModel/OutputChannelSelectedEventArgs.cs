/*
 * Carries the output DSP channel that was selected, as a settable property.
 */
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
	public class OutputChannelSelectedEventArgs
	{
		public IOutputDspModel Channel { get; set; }
	}
}
