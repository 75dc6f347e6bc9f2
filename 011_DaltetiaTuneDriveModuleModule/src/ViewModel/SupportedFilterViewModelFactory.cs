using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Turns a device's filter list into palette entries.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SupportedFilterViewModelFactory
    {
        public IEnumerable<SupportedFilterViewModel> Create(IEnumerable<ISupportedFilter> filters)
        {
            return filters.Select(i => new SupportedFilterViewModel
            {
                ShapeId = i.DeviceValue,
                Caption = i.Name,
                FullName = i.Name,
                Group = i.Group
            }).ToList();
        }

        /// <summary>
        /// The input high-pass filters every given channel supports, in the first channel's order.
        /// </summary>
        public IEnumerable<SupportedFilterViewModel> GetCommonHighPassFilters(IEnumerable<IInputDspModel> channels)
        {
            var list = channels.ToList();
            if (!list.Any()) return Enumerable.Empty<SupportedFilterViewModel>();
            var common = list.First().HighPassFilters
                .Where(f => list.Skip(1).All(c => c.HighPassFilters.Any(i => i.DeviceValue == f.DeviceValue)));
            return Create(common);
        }
    }
}
