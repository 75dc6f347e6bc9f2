/*
 * Defines a filter base carrying a name and a list type of filters.
 */
using System.Collections.Generic;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    internal class FilterBase
    {
        public string Name { get; private set; }
    }

    internal sealed class FilterCollection : List<FilterBase>
    {
    }
}
