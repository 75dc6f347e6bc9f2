/*
 * Builds a regular expression that matches paths ending in any of a set of file extensions. The
 * extensions come either as a plain list or from a Win32 file-dialog filter string, and both
 * routes end in the same validation and pattern assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class FileExtensionFilterRegexFactory
    {
        /// <summary>
        /// Returns the exception rather than throwing it, so each Create overload throws it itself;
        /// an empty list, an empty entry or a wildcard character all fail.
        /// </summary>
        private Exception Assert(List<string> items, string paramName)
        {
            if (!items.Any())
            {
                return new ArgumentException(paramName);
            }

            var invalid = items.Where(i => string.IsNullOrEmpty(i));
            if (invalid.Any())
            {
                return new ArgumentException(paramName);
            }

            if (items.Any(i => i.Contains("*") || i.Contains("?")))
            {
                return new ArgumentException(paramName);
            }

            return null;
        }

        public Regex Create(params string[] extensions)
        {
            if (extensions == null)
            {
                throw new ArgumentNullException("extensions");
            }

            // Duplicates are removed first: Create("lpr", "db", "lpr") gives the pattern
            // \.(?:lpr|db)$, which matches "a.lpr" but not "a.lprx", and not "lpr" without a dot.
            var list = extensions.Cast<string>().Distinct().ToList();
            var result = Assert(list, "extensions");
            if (result != null)
            {
                throw result;
            }

            var expression = string.Join("|", list);
            return new Regex(ToExpression(expression));
        }

        public Regex Create(IEnumerable<string> extensions)
        {
            if (extensions == null)
            {
                throw new ArgumentNullException("extensions");
            }

            var list = extensions.Distinct().ToList();
            var result = Assert(list, "extensions");
            if (result != null)
            {
                throw result;
            }

            var expression = string.Join("|", list);
            return new Regex(ToExpression(expression));
        }

        public Regex CreateFromFilter(string win32FilterExpression)
        {
            if (string.IsNullOrWhiteSpace(win32FilterExpression))
            {
                throw new ArgumentException("win32FilterExpression");
            }

            // Example: "Libraries|*.lpr|Databases|*.db" splits into four items, which form two
            // pairs; each pair's second item is trimmed and cut after its last dot, giving "lpr"
            // and "db".
            var list = win32FilterExpression.Split('|').ToList();
            if (!list.Any())
            {
                throw new ArgumentException("win32FilterExpression");
            }
            if(list.Count % 2 != 0)
            {
                // Win32 filter has alternating even pairs i.e (lpr|*.lpr|db|*.db)
                throw new ArgumentException("win32FilterExpression");
            }

            var invalid = list.Where(i => string.IsNullOrEmpty(i));
            if (invalid.Any())
            {
                // Disallow empty items, e.g a un-terminated pair alternating
                throw new ArgumentException("win32FilterExpression");
            }

            var actual = new List<string>();
            while (list.Any())
            {
                var single = list.Take(2);
                var extension = single.Last().Trim().Split('.').Last();
                // A pattern such as *.* leaves "*", so that pair is skipped; if every pair is
                // skipped, the empty list makes Create throw ArgumentException.
                if(extension.Contains("*") || extension.Contains("?"))
                {
                    // Ignore, this is a wild-card extension
                }
                else
                {
                    actual.Add(extension);
                }

                list = list.Skip(2).ToList();
            }

            return Create(actual.Distinct());
        }

        /// <summary>
        /// The group is anchored after a literal dot and at the end of the input, so only the final
        /// extension of a path counts.
        /// </summary>
        private string ToExpression(string list) => @"\.(?:" + list + ")$";
    }
}
