using System.Collections.Generic;
using System.Reflection;

using Daltetia.Branding;
using Daltetia.Host.Infrastructure.IoC;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Maps a wire-level model number to its architecture by
    /// reading <c>[ModelArchitecture]</c> declared once on each
    /// <see cref="SupportedModelTypes"/> member. Model numbers absent
    /// from the enum have no entry and fall through to the caller's
    /// fallback.
    /// </summary>
    public static class DeviceArchitectureResolver
    {
        /// <summary>
        /// Built once during type initialization; an exception thrown while building surfaces as a
        /// TypeInitializationException on first use.
        /// </summary>
        private static readonly IReadOnlyDictionary<SupportedModelTypes, DeviceArchitecture> ByModelType = ReadDeclaredArchitectures();

        public static bool TryResolve(int modelNo, out DeviceArchitecture architecture)
        {
            // Any int casts to the enum unchecked; undefined values simply miss the dictionary.
            return ByModelType.TryGetValue((SupportedModelTypes)modelNo, out architecture);
        }

        public static DeviceArchitecture Resolve(int modelNo, DeviceArchitecture fallback)
        {
            return TryResolve(modelNo, out var architecture) ? architecture : fallback;
        }

        private static IReadOnlyDictionary<SupportedModelTypes, DeviceArchitecture> ReadDeclaredArchitectures()
        {
            var map = new Dictionary<SupportedModelTypes, DeviceArchitecture>();
            foreach (var field in typeof(SupportedModelTypes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetCustomAttribute<ModelArchitectureAttribute>() is { } declared)
                    map.Add((SupportedModelTypes)field.GetValue(null), declared.Architecture);
            }
            return map;
        }
    }
}
