/*
 * Holds one settable channel number, with no range checking applied.
 */
namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    public sealed class SourceChannelConfiguration
    {
        public int ChannelNo { get; set; }
    }
}
