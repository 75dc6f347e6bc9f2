using System.Collections.Generic;
using System.Linq;
using MahApps.Metro;
using Daltetia.Host.Model;
using Daltetia.Host.Properties;

namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// Lists the MahApps themes and accents, picks the saved ones, and repairs settings that name
    /// nothing known.
    /// </summary>
    internal class ThemesInitializer
    {
        public ThemesInitializer()
        {
            #region Themes

            //Add all available themes.
            Themes = ThemeManager.AppThemes.Select(a => new ApplicationTheme
            {
                Name = a.Name,
                BorderColorBrush = a.Resources["BlackColorBrush"] as System.Windows.Media.Brush,
                ColorBrush = a.Resources["WhiteColorBrush"] as System.Windows.Media.Brush
            }).ToList();

            #endregion

            #region Accent colors

            //Add all available accent colors.
            AccentColors = ThemeManager.Accents.Select(a => new AccentColor
            {
                Name = a.Name,
                ColorBrush = a.Resources["AccentColorBrush"] as System.Windows.Media.Brush
            }).ToList();

            #endregion

            bool changed = false;

            //Get AppTheme by name from settings
            SelectedTheme = Themes.FirstOrDefault(t => t.Name == Settings.Default.AppTheme);

            //If we didn't get back an app theme, we can select the last one.
            if (SelectedTheme == null)
            {
                // An unknown or empty saved name falls back to the last theme, and that name is
                // written back to settings.
                SelectedTheme = Themes.Last();
                Settings.Default.AppTheme = SelectedTheme.Name;
                changed = true;
            }

            SelectedAccentColor = AccentColors.FirstOrDefault(t => t.Name == Settings.Default.AppAccentColor);
            //If we didn't get back an accent color, we can select a default one
            //Let's select the cyan accent (For no particular reason)
            if (SelectedAccentColor == null)
            {
                // Cyan is preferred, else the first accent; First throws if there are no accents.
                SelectedAccentColor = AccentColors.FirstOrDefault(i => i.Name == "Cyan") ?? AccentColors.First();
                Settings.Default.AppAccentColor = SelectedAccentColor.Name;
                changed = true;
            }

            // Settings are saved only when a fallback replaced a stored value.
            if (changed) Settings.Default.Save();
        }

        public List<ApplicationTheme> Themes { get; private set; }

        public List<AccentColor> AccentColors { get; private set; }

        public ApplicationTheme SelectedTheme { get; private set; }
        public AccentColor SelectedAccentColor { get; private set; }
    }
}
