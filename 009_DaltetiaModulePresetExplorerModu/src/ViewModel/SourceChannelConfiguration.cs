/*
 * Carries one settable channel number and nothing else.
 */
namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    public sealed class SourceChannelConfiguration
    {
        public int ChannelNo { get; set; }
    }
}
