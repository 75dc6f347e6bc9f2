// Stand-in for MahApps.Metro 1.x (not served by NuGet here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]

namespace MahApps.Metro
{
    /// <summary>An accent colour: a named set of accent resources.</summary>
    public class Accent
    {
        public Accent(string name, ResourceDictionary resources)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Resources = resources ?? throw new ArgumentNullException(nameof(resources));
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    /// <summary>A base theme (light or dark): a named set of background/foreground resources.</summary>
    public class AppTheme
    {
        public AppTheme(string name, ResourceDictionary resources)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Resources = resources ?? throw new ArgumentNullException(nameof(resources));
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    /// <summary>
    /// Keeps the known themes and accents and applies them by swapping their dictionaries in
    /// Application.Resources.MergedDictionaries.
    /// </summary>
    public static class ThemeManager
    {
        private static readonly List<AppTheme> appThemes = new List<AppTheme>
        {
            // "White" is the background and "Black" the foreground, so the dark theme inverts them.
            CreateTheme("BaseLight", Colors.White, Colors.Black),
            CreateTheme("BaseDark", Color.FromRgb(0x25, 0x25, 0x25), Colors.White),
        };

        private static readonly List<Accent> accents = new[]
        {
            ("Red", 0xE51400), ("Green", 0x60A917), ("Blue", 0x119EDA), ("Purple", 0x6459DF),
            ("Orange", 0xFA6800), ("Lime", 0xA4C400), ("Emerald", 0x008A00), ("Teal", 0x00ABA9),
            ("Cyan", 0x1BA1E2), ("Cobalt", 0x0050EF), ("Indigo", 0x6A00FF), ("Violet", 0xAA00FF),
            ("Pink", 0xF472D0), ("Magenta", 0xD80073), ("Crimson", 0xA20025), ("Amber", 0xF0A30A),
            ("Yellow", 0xE3C800), ("Brown", 0x825A2C), ("Olive", 0x6D8764), ("Steel", 0x647687),
            ("Mauve", 0x76608A), ("Taupe", 0x87794E), ("Sienna", 0xA0522D),
        }.Select(a => CreateAccent(a.Item1, a.Item2)).ToList();

        public static IEnumerable<AppTheme> AppThemes => appThemes.AsReadOnly();

        public static IEnumerable<Accent> Accents => accents.AsReadOnly();

        public static AppTheme GetAppTheme(string appThemeName)
        {
            if (appThemeName == null) throw new ArgumentNullException(nameof(appThemeName));
            return appThemes.FirstOrDefault(t => string.Equals(t.Name, appThemeName, StringComparison.OrdinalIgnoreCase));
        }

        public static Accent GetAccent(string accentName)
        {
            if (accentName == null) throw new ArgumentNullException(nameof(accentName));
            return accents.FirstOrDefault(a => string.Equals(a.Name, accentName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Puts the accent's and the theme's dictionaries in place of the ones merged now, in the
        /// same slot. A null accent or theme leaves that part as it is.
        /// </summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            var merged = app.Resources.MergedDictionaries;
            if (newAccent != null) Swap(merged, accents.Select(a => a.Resources), newAccent.Resources);
            if (newTheme != null) Swap(merged, appThemes.Select(t => t.Resources), newTheme.Resources);
        }

        /// <summary>
        /// Finds the theme and accent whose dictionaries are merged into the application (the last
        /// merged one wins). An item is null when none of its kind is merged.
        /// </summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            var merged = app.Resources.MergedDictionaries.Reverse().ToList();
            var theme = merged.Select(d => appThemes.FirstOrDefault(t => t.Resources == d)).FirstOrDefault(t => t != null);
            var accent = merged.Select(d => accents.FirstOrDefault(a => a.Resources == d)).FirstOrDefault(a => a != null);
            return Tuple.Create(theme, accent);
        }

        private static void Swap(IList<ResourceDictionary> merged, IEnumerable<ResourceDictionary> known, ResourceDictionary wanted)
        {
            var knownSet = new HashSet<ResourceDictionary>(known);
            int slot = -1;
            for (int i = merged.Count - 1; i >= 0; i--)
            {
                if (!knownSet.Contains(merged[i])) continue;
                merged.RemoveAt(i);
                slot = i;
            }
            if (slot < 0) merged.Add(wanted);
            else merged.Insert(slot, wanted);
        }

        private static AppTheme CreateTheme(string name, Color white, Color black)
        {
            var resources = new ResourceDictionary
            {
                ["WhiteColor"] = white,
                ["BlackColor"] = black,
                ["WhiteColorBrush"] = Frozen(white),
                ["BlackColorBrush"] = Frozen(black),
            };
            return new AppTheme(name, resources);
        }

        private static Accent CreateAccent(string name, int rgb)
        {
            var color = Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            var resources = new ResourceDictionary
            {
                ["AccentColor"] = color,
                ["AccentColorBrush"] = Frozen(color),
            };
            return new Accent(name, resources);
        }

        private static SolidColorBrush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
