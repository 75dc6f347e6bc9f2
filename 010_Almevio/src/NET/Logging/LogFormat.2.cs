/*
 * Renders an object as indented text through reflection for debug logs. GetStructAsString and
 * PrintLabelAndValue call each other: each member becomes a "name: value," entry, a nested object
 * opens a brace block at the member's own indent, and a collection lists its elements. Each level
 * adds four spaces, so a struct with one int field A set to 1 renders as three lines: "{", "    A:
 * 1," and "}".
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Almevio.NET.Logging
{
    class LogFormat
    {
        private static string IndentForTabs(int tabCount)
        {
            // Uses 4 spaces per level; for example, level 2 gives 8 spaces.
            var tabs = new string(' ', tabCount * 4);
            return tabs;
        }

        /// <summary>
        /// structure must not be null, because GetType is called on it. Primitives and strings
        /// print inline. Other types list their public properties, then their public fields,
        /// skipping members of a value type's own type.
        /// </summary>
        internal static string GetStructAsString(object structure, int tabCount = 0)
        {
            var type = structure.GetType();
            var tabs = IndentForTabs(tabCount);
            if (type.IsPrimitive || type == typeof(string))
                return $"{tabs}{structure}";
            var builder = new StringBuilder();
            builder.AppendLine($"{tabs}{{");
            foreach (PropertyInfo propertyInfo in type.GetProperties())
            {
                // Skipping a member of the value's own type stops the recursion from visiting the
                // same type again.
                if (type.IsValueType && propertyInfo.PropertyType == type)
                    continue;
                var labelAndValueStr = PrintLabelAndValue(propertyInfo.PropertyType, propertyInfo.Name, propertyInfo.GetValue(structure), tabCount + 1);
                builder.AppendLine(labelAndValueStr);
            }
            foreach (FieldInfo fieldInfo in type.GetFields())
            {
                if (type.IsValueType && fieldInfo.FieldType == type)
                    continue;
                var labelAndValueStr = PrintLabelAndValue(fieldInfo.FieldType, fieldInfo.Name, fieldInfo.GetValue(structure), tabCount + 1);
                builder.AppendLine(labelAndValueStr);
            }
            builder.Append($"{tabs}}}");
            return builder.ToString();
        }

        private static string PrintLabelAndValue(Type type, string name, object value, int tabCount)
        {
            var builder = new StringBuilder();
            var tabs = IndentForTabs(tabCount);
            if (value == null)
            {
                builder.Append(tabs + name + ": null");
            }
            else
            {
                // Arrays and other ICollection values list each element at the member's indent;
                // null elements print as null.
                if (value is ICollection collection)
                {
                    builder.AppendLine($"{tabs}{name}: [");
                    foreach (var c in collection)
                    {
                        builder.AppendLine(c == null ? tabs + "null" : GetStructAsString(c, tabCount) ?? "");
                    }
                    builder.AppendLine($"{tabs}]");
                }
                else if (type.IsPrimitive || type == typeof(string))
                {
                    builder.Append($"{tabs}{name}: {value}");
                }
                else
                {
                    builder.AppendLine($"{tabs}{name}:");
                    // A nested object recurses at the same indent, so its braces line up under its
                    // label.
                    var struc = GetStructAsString(value, tabCount);
                    builder.Append(struc);
                }
            }
            // Every entry, null ones included, ends in a comma.
            builder.Append(",");
            return builder.ToString();
        }
    }
}
