/*
 * Defines outcome notifications for installing a preset-library file, each carrying the source
 * file and the time it was actioned, plus a theme initializer. ThemesInitializer turns the MahApps
 * ThemeManager themes and accents into model lists, then selects the ones whose names are stored
 * in the application settings. A stored name that matches nothing falls back to a default, which
 * is written back to the settings and saved once.
 */
using System.Threading.Channels;
using Daltetia.Host.Events;
using Daltetia.Host.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace Daltetia.Host.ViewModel;

/// <summary>
/// Only the security-issue subclass adds data, a Reason; the other outcomes are told apart by their
/// type alone.
/// </summary>
abstract class PresetLibraryInstallationOutcomeNotificationBase
{
    public FileInfo SourceFileInfo { get; set; }

    public DateTime ActionedOn { get; set; }
}

sealed class PresetLibraryInstallationFileMissingNotification : PresetLibraryInstallationOutcomeNotificationBase
{
}

sealed class PresetLibraryInstallationFileNotSupportedNotification : PresetLibraryInstallationOutcomeNotificationBase
{
}

sealed class PresetLibraryInstallationSecurityIssueNotification : PresetLibraryInstallationOutcomeNotificationBase
{
    public string Reason { get; internal set; }
}

sealed class PresetLibraryInstallationCanceledNotification : PresetLibraryInstallationOutcomeNotificationBase
{
}

sealed class ThemesInitializer
{
    public List<Model.ApplicationTheme> Themes { get; private set; }

    public ThemesInitializer()
    {
        Themes = MahApps.Metro.ThemeManager.AppThemes.Select(a => new Model.ApplicationTheme()
        {
            Name = a.Name,
            BorderColorBrush = a.Resources["BlackColorBrush"] as Brush,
            ColorBrush = a.Resources["WhiteColorBrush"] as Brush
        }).ToList();

        AccentColors = MahApps.Metro.ThemeManager.Accents
              .Select(a => new Model.AccentColor()
              {
                  Name = a.Name,
                  ColorBrush = a.Resources["AccentColorBrush"] as Brush
              }).ToList();

        // Either fallback sets this, so Save runs at most once, and not at all when both stored
        // names matched.
        var areDefaultsStored = false;

        SelectedTheme = Themes
                .FirstOrDefault(t => t.Name == Properties.Settings.Default.AppTheme);
        if (SelectedTheme is null)
        {
            // Example: a stored theme name that matches no theme selects the last one listed; Last
            // throws if ThemeManager lists no themes.
            SelectedTheme = Themes.Last();
            Properties.Settings.Default.AppTheme = SelectedTheme.Name;
            areDefaultsStored = true;
        }

        SelectedAccentColor = AccentColors
                .FirstOrDefault(t => t.Name == Properties.Settings.Default.AppAccentColor)!;

        if (SelectedAccentColor is null)
        {
            // Example: stored accent "Foo" matches nothing, so Cyan is tried next and, if it is
            // absent, the first accent is used; First throws on an empty list.
            var accentColor = AccentColors.FirstOrDefault(i => i.Name == "Cyan");

            accentColor ??= AccentColors.First();

            SelectedAccentColor = accentColor;

            Properties.Settings.Default.AppAccentColor = accentColor.Name;

            areDefaultsStored = true;
        }

        if (areDefaultsStored)
            Properties.Settings.Default.Save();
    }

    public List<Model.AccentColor> AccentColors { get; private set; }

    public Model.ApplicationTheme SelectedTheme { get; private set; }

    public Model.AccentColor SelectedAccentColor { get; private set; }
}
