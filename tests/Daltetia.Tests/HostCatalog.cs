using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Daltetia.Tests
{
    /// <summary>
    /// The Host's catalogs as <c>Bootstrapper.2</c>'s ConfigureAggregateCatalog composes them: the three assemblies it names,
    /// then its directory patterns over the folder the program's assemblies lie in, matched case-insensitively (as on Windows).
    /// Mono has no WPF, so the types whose part definitions need it are left out.
    /// </summary>
    public static class HostCatalog
    {
        static readonly string[] Patterns =
        {
            "Daltetia.Tune.Charting.dll", "Daltetia.ModulePreset.Infrastructure.dll", "daltetia*.module.dll",
            "daltetia*.providers.dll", "daltetia.security.dll", "Daltetia.Cataloguing.dll", "Daltetia.Firmware.Update.Module.ViewModel.dll",
        };

        static List<Type> _types;

        public static IEnumerable<Assembly> Assemblies()
        {
            yield return Assembly.Load("Daltetia.Host");
            yield return Assembly.Load("Daltetia.Host.Infrastructure");
            yield return Assembly.Load("Daltetia.Updates");
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var files = Directory.GetFiles(folder, "*.dll").Select(Path.GetFileName).ToList();
            foreach (var pattern in Patterns)
            {
                var regex = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                foreach (var file in files.Where(f => regex.IsMatch(f)).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                    yield return Assembly.Load(Path.GetFileNameWithoutExtension(file));
            }
        }

        /// <summary>Every type of the catalog assemblies whose part definition loads without WPF.</summary>
        public static IReadOnlyList<Type> Types()
        {
            if (_types != null) return _types;
            var types = new List<Type>();
            foreach (var assembly in Assemblies())
            {
                Type[] all;
                try { all = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in all)
                {
                    try
                    {
                        var part = new TypeCatalog(type).Parts.SingleOrDefault();
                        if (part == null) continue;
                        _ = part.ExportDefinitions.ToList();
                        _ = part.ImportDefinitions.Select(i => i.Constraint).ToList();
                        types.Add(type);
                    }
                    catch (Exception) { }
                }
            }
            return _types = types;
        }

        /// <summary>The catalog, less the types that <paramref name="leaveOut"/> names (by full name).</summary>
        public static ComposablePartCatalog Create(params string[] leaveOut) =>
            new TypeCatalog(Types().Where(t => !leaveOut.Contains(t.FullName)));
    }
}
