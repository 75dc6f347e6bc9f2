/*
 * Restores the saved MahApps theme together with the Cyan accent and passes the theme to the app's
 * own theme manager. A missing or unknown saved theme name is replaced by the last theme MahApps
 * knows. Settings are saved only when Apply had to change them.
 */
using log4net;
using MahApps.Metro;
using Daltetia.Styles;
using System.Linq;
using System.Windows;

namespace Daltetia.Host.Providers {
    internal sealed class RestoreThemeProvider {
        public void Apply() {
            bool updateSettings = false;

            AppTheme desiredTheme;

            var selectedTheme = Properties.Settings.Default.AppTheme;

            if (string.IsNullOrEmpty(selectedTheme)) {
                desiredTheme = ThemeManager.AppThemes.Last();
                Properties.Settings.Default.AppTheme = desiredTheme.Name;
                updateSettings = true;
            } else {
                desiredTheme = ThemeManager.AppThemes.FirstOrDefault(i => i.Name == selectedTheme);
                if (desiredTheme == null) {
                    desiredTheme = ThemeManager.AppThemes.Last();
                    Properties.Settings.Default.AppTheme = desiredTheme.Name;
                    updateSettings = true;
                }
            }
            // The style is first switched to the desired theme while keeping the currently
            // detected accent, and only then is the accent replaced.
            var detected = ThemeManager.DetectAppStyle(Application.Current);

            //first, reset current theme
            ThemeManager.ChangeAppStyle(Application.Current,
                                        detected.Item2,
                                        desiredTheme
                                        );



            // The accent is looked up by the fixed name Cyan, not by the saved AppAccentColor;
            // only when no Cyan accent exists is the first accent used and stored.
            var accentColor = ThemeManager.Accents.FirstOrDefault(t => t.Name == "Cyan");
            if (accentColor == null) {
                accentColor = ThemeManager.Accents.First();
                Properties.Settings.Default.AppAccentColor = accentColor.Name;
                updateSettings = true;
            }

            ThemeManager.ChangeAppStyle(Application.Current, accentColor, desiredTheme);




            DaltetiaThemeManager.ApplyTheme(desiredTheme.Name);
            if (updateSettings)
                Properties.Settings.Default.Save();
        }
    }


}
