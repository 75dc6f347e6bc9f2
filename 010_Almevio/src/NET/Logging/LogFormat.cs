using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Almevio.NET.Logging
{
    class LogFormat
    {
        /// <summary>
        /// This simple function helps us print the structures that are returned
        /// from the native dll.  It probably isn't very complete, but it seems
        /// to work.  Nested structures are printed in the partiular format we
        /// needed for iAnnounce logs (i.e. user_data is often a nested structure,
        /// as are things like addr, payload, etc.).
        /// </summary>
        /// <param name="tabCount">Number of tabs to start the print with</param>
        /// <returns>A string containing the formatted name/value pairs (JSON-like)</returns>
        internal static string GetStructAsString(object structure, int tabCount = 0)
        {
            // structure must not be null, since GetType would throw. A null item of a printed
            // collection prints as null instead.
            var type = structure.GetType();
            string thisTab = IndentForTabs(tabCount);
            if (type.IsPrimitive || type == typeof(string))
            {
                return string.Format("{0}{1}", thisTab, structure);
            }

            // This will be the return string containing all of the member variables
            var sb = new StringBuilder();
            sb.AppendLine(thisTab + "{");

            // Public properties print before public fields, each one level deeper than the braces.
            var properties = type.GetProperties();
            foreach (var property in properties)
            {
                string tab = PrintLabelAndValue(property.PropertyType, property.Name, property.GetValue(structure), tabCount + 1);
                sb.AppendLine(tab);
            }
            var fields = type.GetFields();

            foreach (var field in fields)
            {
                string tab = PrintLabelAndValue(field.FieldType, field.Name, field.GetValue(structure), tabCount + 1);
                sb.AppendLine(tab);
            }
            sb.Append(thisTab + "}");
            return sb.ToString();
        }

        private static string IndentForTabs(int tabCount)
        {
            // Four spaces per level, so tabCount 2 gives 8 spaces.
            return "".PadLeft(tabCount * 4);
        }

        /// <summary>
        /// Formats one name/value pair. Collections are printed as a list of
        /// their items and nested structures are printed recursively. Other
        /// primitive data types like System.Int32 are
        /// returned with their printed value.
        /// </summary>
        /// <param name="type">The type of attribute to print</param>
        /// <param name="name">The string label of the attribute</param>
        /// <param name="value">The value to printed</param>
        /// <param name="tabCount">The number of tabs to start the print on</param>
        /// <returns>A string of formatted name/value pair</returns>
        private static string PrintLabelAndValue(Type type, string name, object value, int tabCount)
        {
            var sb = new StringBuilder();
            string tab = IndentForTabs(tabCount);
            if (value == null)
                sb.Append(tab + name + ": null");
            else if (value is ICollection collection)
            {
                sb.AppendLine(tab + name + ": [");
                foreach (var obj in collection)
                    sb.AppendLine(obj == null ? tab + "null" : GetStructAsString(obj, tabCount) ?? "");
                sb.AppendLine(tab + "]");
            }
            else if (type.IsPrimitive || type == typeof(string) || value is Enum || value is decimal || value is DateTime)
            {
                sb.Append(string.Format("{0}{1}: {2}", tab, name, value));
            }
            else
            {
                // A nested structure opens on the next line at the label's indent.
                sb.AppendLine(tab + name + ":");
                sb.Append(GetStructAsString(value, tabCount));
            }
            // Every pair, the last one included, ends with a comma.
            sb.Append(",");
            return sb.ToString();
        }
    }
}
