using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.ModulePreset.Infrastructure
{
    /// <summary>
    /// One choice of the "add new preset" list: a drive module with this many output channels.
    /// </summary>
    public sealed class AddModuleConfigItem
    {
        public AddModuleConfigItem(int channelCount)
        {
            ChannelCount = channelCount;
        }

        public int ChannelCount { get; }
    }

    /// <summary>
    /// Builds the choices for 1 to maxChannelCount output channels, in ascending order.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AddModuleConfigItemFactory
    {
        public IEnumerable<AddModuleConfigItem> Create(int maxChannelCount) =>
            Enumerable.Range(1, System.Math.Max(0, maxChannelCount)).Select(i => new AddModuleConfigItem(i)).ToList();
    }
}
