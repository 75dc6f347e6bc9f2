/*
 * Declares an empty parser class holding only a parameterless constructor.
 */
namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    internal sealed class FilterParser
    {
        public FilterParser()
        {
        }
    }
}
