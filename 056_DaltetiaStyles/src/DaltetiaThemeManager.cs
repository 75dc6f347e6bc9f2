using System;
using System.Linq;
using System.Windows;

namespace Daltetia.Styles
{
    /// <summary>
    /// Manages Daltetia-specific theme resources that complement MahApps' light/dark theme.
    /// 
    /// This manager handles the dynamic resources logic.
    /// </summary>
    public static class DaltetiaThemeManager
    {
        /// <summary>
        /// Existing sets are found only by comparing Source with these two URIs. A set loaded under
        /// any other URI is not replaced, and another one is added.
        /// </summary>
        private static readonly Uri DarkThemeUri = new Uri(
            "pack://application:,,,/Daltetia.Styles;component/Themes/Dark.xaml",
            UriKind.Absolute);

        private static readonly Uri LightThemeUri = new Uri(
            "pack://application:,,,/Daltetia.Styles;component/Themes/Light.xaml",
            UriKind.Absolute);

        /// <summary>
        /// Fired when the Daltetia theme changes. Subscribers can update custom UI elements.
        /// </summary>
        public static event EventHandler ThemeChanged;

        /// <summary>
        /// Apply a Daltetia theme by switching the Daltetia-specific resource dictionary.
        /// </summary>
        public static void ApplyTheme(string mahAppsThemeName)
        {
            // This requires a running Application. A null theme name, or one without "Light",
            // selects the dark set.
            var appResources = Application.Current.Resources.MergedDictionaries;

            // Find existing Daltetia theme dictionary
            var existingThemeDict = appResources
                .FirstOrDefault(d => d.Source != null &&
                    (d.Source == DarkThemeUri || d.Source == LightThemeUri));

            // Determine which theme to load based on MahApps theme name
            var newThemeUri = mahAppsThemeName?.IndexOf("Light", StringComparison.OrdinalIgnoreCase) >= 0
                ? LightThemeUri
                : DarkThemeUri;

            // Load new theme dictionary
            var newThemeDict = new ResourceDictionary { Source = newThemeUri };

            if (existingThemeDict != null)
            {
                // Replace existing theme dictionary
                var index = appResources.IndexOf(existingThemeDict);
                // Inserting at the old index before removing keeps the set in the same slot. Later
                // merged dictionaries win on duplicate keys, so the slot decides precedence.
                appResources.Insert(index, newThemeDict);
                appResources.Remove(existingThemeDict);
            }
            else
            {
                // First time applying theme - add to the end
                appResources.Add(newThemeDict);
            }

            // Notify subscribers
            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
