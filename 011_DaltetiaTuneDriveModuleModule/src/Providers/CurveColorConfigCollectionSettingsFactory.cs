/*
 * Loads the curve color entries from application settings and returns them keyed by name. If the
 * stored value is missing, fails to load, has the wrong size or has clashing names, it saves a
 * default set instead. Fetch does all the checking and caches its result, while Create and
 * CreateDefault only build the twelve default entries it falls back to.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    internal sealed class CurveColorConfigCollectionSettingsFactory
    {
        /// <summary>
        /// Holds the result of the first successful Fetch; later calls return this same dictionary
        /// without rereading settings.
        /// </summary>
        private Dictionary<string, CurveColorConfiguration> _items;

        public Dictionary<string, CurveColorConfiguration> Fetch()
        {
            if (_items != null) return _items;
            // Reading the stored setting can itself throw, so any exception here also resets it to
            // the defaults.
            try
            {
                if (Properties.Settings.Default.CurveAppearanceConfig == null)
                {
                    Properties.Settings.Default.CurveAppearanceConfig = CreateDefault();
                    Properties.Settings.Default.Save();
                }
            }
            catch
            {
                Properties.Settings.Default.CurveAppearanceConfig = CreateDefault();
                Properties.Settings.Default.Save();
            }
            // Only the entry count is compared, so a stored set of twelve entries is kept even if
            // its names differ from the defaults.
            if (Properties.Settings.Default.CurveAppearanceConfig.Count != CreateDefault().Count)
            {
                Properties.Settings.Default.CurveAppearanceConfig = CreateDefault();
                Properties.Settings.Default.Save();
            }
            try
            {
                // ToDictionary throws on a duplicate or null Name, and the catch treats that as
                // bad data and replaces it with the defaults.
                _items = Properties.Settings.Default.CurveAppearanceConfig.ToDictionary(i => i.Name);
            }
            catch (System.Exception)
            {
                Properties.Settings.Default.CurveAppearanceConfig = CreateDefault();
                Properties.Settings.Default.Save();
                _items = Properties.Settings.Default.CurveAppearanceConfig.ToDictionary(i => i.Name);
            }
            return _items;
        }

        /// <summary>
        /// Copies the color's channels and gives every default entry the same opacity of 0.45,
        /// applied on top of its alpha.
        /// </summary>
        private CurveColorConfiguration Create(string name, System.Windows.Media.Color color)
        {
            return new CurveColorConfiguration
                       {
                           Name = name,
                           Red = color.R,
                           Green = color.G,
                           Blue = color.B,
                           Alpha = color.A,
                           Opacity = 0.45
                       };
        }

        /// <summary>
        /// Builds a new collection on each call, so Fetch's count check allocates one just to read
        /// its count.
        /// </summary>
        private CurveColorConfigCollection CreateDefault()
        {
            var col = new CurveColorConfigCollection
                          {
                              Create("LowShelf1", System.Windows.Media.Colors.Blue),
                              Create("LowShelf2", System.Windows.Media.Colors.Purple),
                              Create("Bell1", System.Windows.Media.Colors.Orange),
                              Create("Bell2", System.Windows.Media.Colors.Aquamarine),
                              Create("Bell3", System.Windows.Media.Colors.Cyan),
                              Create("Bell4", System.Windows.Media.Colors.LawnGreen),
                              Create("Bell5", System.Windows.Media.Colors.Yellow),
                              Create("Bell6", System.Windows.Media.Colors.Fuchsia),
                              Create("Bell7", System.Windows.Media.Colors.LightCoral),
                              Create("Bell8", System.Windows.Media.Colors.DodgerBlue),
                              Create("OutputHighpass", System.Windows.Media.Colors.DarkRed),
                              Create("InputHighpass", System.Windows.Media.Colors.Yellow),
                          };
            return col;
        }
    }
}
