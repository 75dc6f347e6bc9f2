using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using MahApps.Metro;
using Daltetia.Diagnostics;
using Daltetia.Host.Properties;

namespace Daltetia.Host.Providers
{
    /// <summary>
    /// Applies the saved theme to the running application at startup.
    /// </summary>
    internal sealed class RestoreThemeProvider
    {
        #region Methods

        public void Apply()
        {
            bool changed = false;

            //Try to detect the selected theme
            string selectedTheme = Settings.Default.AppTheme;
            AppTheme appTheme;
            // An empty name and an unknown name both fall back to the last theme, which is then
            // stored.
            if (string.IsNullOrEmpty(selectedTheme))
            {
                appTheme = ThemeManager.AppThemes.Last();
                Settings.Default.AppTheme = appTheme.Name;
                changed = true;
            }
            else
            {
                appTheme = ThemeManager.AppThemes.FirstOrDefault(i => i.Name == selectedTheme);
                if (appTheme == null)
                {
                    appTheme = ThemeManager.AppThemes.Last();
                    Settings.Default.AppTheme = appTheme.Name;
                    changed = true;
                }
            }

            //Set the theme
            var tuple = ThemeManager.DetectAppStyle(Application.Current);
            // The theme is changed first while the current accent (Item2) is kept.
            ThemeManager.ChangeAppStyle(Application.Current, tuple.Item2, appTheme);

            //Use the cyan accent color
            Accent accentColor = ThemeManager.Accents.FirstOrDefault(t => t.Name == "Cyan");
            //If there is no cyan accent, fall back to the first one
            if (accentColor == null)
            {
                accentColor = ThemeManager.Accents.First();
                // The stored accent is written only when Cyan is missing and the first accent is
                // used.
                Settings.Default.AppAccentColor = accentColor.Name;
                changed = true;
            }

            //Set the accent color
            ThemeManager.ChangeAppStyle(Application.Current, accentColor, appTheme);

            //Update settings if one of the above operation was failed due to a corrupted settings
            if (changed) Settings.Default.Save();
        }

        #endregion //Methods
    }
}
