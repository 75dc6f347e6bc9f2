/*
 * Conversion a factory requests when it builds a double-valued entity.
 */
#nullable disable

namespace Daltetia.FullMode.Module.DdnProviders
{
    internal enum ConversionType
    {
        None,
        Type1Log,
        Type2Linear,
        Type3Hertz,
    }
}
