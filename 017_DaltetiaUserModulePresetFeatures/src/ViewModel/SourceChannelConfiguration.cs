/*
 * Holds a single settable channel number and nothing else.
 */
namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    internal sealed class SourceChannelConfiguration
    {
        public int ChannelNo { get; set; }
    }
}
