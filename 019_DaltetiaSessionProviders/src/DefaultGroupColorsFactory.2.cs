/*
 * Supplies the default palette of twelve named group colors, each pairing a fill color with a text
 * color as eight-digit hex strings. Fetch builds a fresh list and fresh entries on every call, so
 * a caller can change its copy without affecting later callers.
 */
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
	internal sealed class DefaultGroupColorsFactory
	{
		public List<Defaults> Fetch()
		{
			// Entry order follows the initializer, so callers that index into the list see Yellow
			// first and Lavender last.
			var defaults = new List<Defaults>
			{
				new Defaults {ColorName = "Yellow", Color = "#ffffff00", FontForeColor = "#ff000000"},
				new Defaults {ColorName = "Lime", Color = "#ffadff2f", FontForeColor = "#ff000000"},
				new Defaults {ColorName = "Green",Color = "#ff32CD32", FontForeColor = "#ffffffff"},
				new Defaults {ColorName = "Cyan", Color = "#ff00ffff", FontForeColor = "#ff000000"},
				 new Defaults {ColorName = "Blue", Color = "#ff4169E1", FontForeColor = "#ffffffff"},
				new Defaults {ColorName = "Purple", Color = "#ff9932CC", FontForeColor = "#ffffffff"},
				new Defaults {ColorName = "Magenta", Color = "#ffFF1493", FontForeColor = "#ffffffff"},
				new Defaults {ColorName = "Mint", Color = "#ff7FFFD4", FontForeColor = "#ff000000"},
				new Defaults {ColorName = "Teal", Color = "#ff5F9EA0", FontForeColor = "#ffffffff"},
				new Defaults {ColorName = "Orange", Color = "#ffFFA500", FontForeColor = "#ffffffff"},
				new Defaults {ColorName = "Maroon", Color = "#ff800000", FontForeColor = "#ffffffff"},
				new Defaults {ColorName = "Lavender", Color = "#ffD8BFD8", FontForeColor = "#ff000000"}
			};
			return defaults;
		}

		/// <summary>
		/// Setters are internal, so code outside this assembly can read entries but not change
		/// them.
		/// </summary>
		public sealed class Defaults
		{
			public string Color { get; internal set; }
			public string FontForeColor { get; internal set; }
			public string ColorName { get; internal set; }
		}
	}
}
