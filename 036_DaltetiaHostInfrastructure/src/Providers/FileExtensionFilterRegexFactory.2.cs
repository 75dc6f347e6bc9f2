/*
 * Builds regular expressions that match file names ending in one of a set of extensions. The input
 * is either a list of extensions or a Windows file dialog filter string. Both routes deduplicate
 * and validate the extensions, then join them into a single alternation anchored at the end of the
 * name.
 */
namespace Daltetia.Host.Infrastructure.Providers {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public sealed class FileExtensionFilterRegexFactory {

        /// <summary>
        /// Returns the exception instead of throwing it, so callers do the throwing. An empty list,
        /// a null or empty extension, or an extension containing * or ? is rejected.
        /// </summary>
        private Exception Assert(List<String> items, String paramName){
            
            if (!items.Any())
                return new ArgumentException("paramName");

            var blanks = items.Where(i => String.IsNullOrEmpty(i));
                    
            if(blanks.Any())
                return new ArgumentException("paramName");


            if (items
                .Any(i => i.Contains("*") || i.Contains("?")))
                    return new ArgumentException("paramName");

            return null;
        }

        public Regex Create(params String[] extensions) {

            if (extensions == null)
                throw new ArgumentNullException("extensions");

            var list = extensions.Cast<String>().Distinct().ToList();

            var error = Assert(list, "extensions");

            if (error != null)
                throw error;

            var listEx = String.Join("|", list);

            return new Regex(ToExpression(listEx));
        }

        public Regex Create(IEnumerable<String> extensions) {

            if (extensions == null)
                throw new ArgumentNullException("extensions");

            var list = extensions.Distinct().ToList();

            var error = Assert(list, "extensions");

            if (error != null)
                throw error;

            var listEx = String.Join("|", list);

            return new Regex(ToExpression(listEx));
        }

        public Regex CreateFromFilter(String win32FilterExpression) {

            if (String.IsNullOrWhiteSpace(win32FilterExpression))
                throw new ArgumentException("win32FilterExpression");

            // The filter alternates display text and pattern, so the piece count must be even; the
            // second piece of each pair holds the pattern.
            var parts = win32FilterExpression.Split('|').ToList();

            if (!parts.Any())
                throw new ArgumentException("win32FilterExpression");

            if(parts.Count % 2 != 0)
                throw new ArgumentException("win32FilterExpression");

            var checkEmpty = parts.Where(i => String.IsNullOrEmpty(i));

            if (checkEmpty.Any())
                throw new ArgumentException("win32FilterExpression");


            var all = new List<String>();

            while (parts.Any()) {

                var two = parts.Take(2);

                // Keeps the text after the last dot. For Presets|*.lpr|All|*.* the pairs give lpr
                // and *; the wildcard is skipped, so the result matches only .lpr. If every
                // pattern is a wildcard, Create receives an empty list and throws.
                var ext = two.Last().Trim().Split('.').Last();

                if (ext.Contains("*") || ext.Contains("?")) {
                    parts = parts.Skip(2).ToList();
                    continue;
                }
                all.Add(ext);

                parts = parts.Skip(2).ToList();
            }


            return Create(all.Distinct());
        }

        /// <summary>
        /// For lpr and db this yields \.(?:lpr|db)$, which matches C:\x\a.lpr but not a.lprx.
        /// </summary>
        private String ToExpression(String list)
            => @"\.(?:" + list + @")$";
    }
}
