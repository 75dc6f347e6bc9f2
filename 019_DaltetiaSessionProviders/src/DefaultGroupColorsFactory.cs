/*
 * Holds a fixed palette of twelve named group colours. Each entry pairs a fill colour with the
 * font colour to draw on it, both as eight-digit hex strings with a leading '#'.
 */
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    internal sealed class DefaultGroupColorsFactory
    {
        /// <summary>
        /// Builds a new list on each call, so a caller can reorder or edit entries without changing
        /// what later calls return. The entries keep the order written below.
        /// </summary>
        public List<Defaults> Fetch()
        {
            var values = new List<Defaults> {
                new Defaults { ColorName = "Yellow",  Color = "#ffffff00", FontForeColor = "#ff000000" },
                new Defaults { ColorName = "Lime",    Color = "#ffadff2f", FontForeColor = "#ff000000" },
                new Defaults { ColorName = "Green",   Color = "#ff32CD32", FontForeColor = "#ffffffff" },
                new Defaults { ColorName = "Cyan",    Color = "#ff00ffff", FontForeColor = "#ff000000" },
                new Defaults { ColorName = "Blue",    Color = "#ff4169E1", FontForeColor = "#ffffffff" },
                new Defaults { ColorName = "Purple",  Color = "#ff9932CC", FontForeColor = "#ffffffff" },
                new Defaults { ColorName = "Magenta", Color = "#ffFF1493", FontForeColor = "#ffffffff" },
                new Defaults { ColorName = "Mint",    Color = "#ff7FFFD4", FontForeColor = "#ff000000" },
                new Defaults { ColorName = "Teal",    Color = "#ff5F9EA0", FontForeColor = "#ffffffff" },
                new Defaults { ColorName = "Orange",  Color = "#ffFFA500", FontForeColor = "#ffffffff" },
                new Defaults { ColorName = "Maroon",  Color = "#ff800000", FontForeColor = "#ffffffff" },
                new Defaults { ColorName = "Lavender",  Color = "#ffD8BFD8", FontForeColor = "#ff000000" },
            };
            return values;
        }

        /// <summary>
        /// Palette entry. Its setters are internal, so code outside this assembly can read entries
        /// but cannot change them.
        /// </summary>
        public sealed class Defaults
        {
            public string Color { get; internal set; }
            public string FontForeColor { get; internal set; }
            public string ColorName { get; internal set; }
        }
    }
}
