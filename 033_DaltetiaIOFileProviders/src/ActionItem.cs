/*
 * Describes one property copy from Source to Target, with RemappedValue replacing the source's
 * value when HasRemappedValue is set.
 */
using System.Reflection;
using Daltetia.Data;

namespace Daltetia.IO.File.Providers;

internal sealed class ActionItem
{
    public PropertyInfo Property { get; set; }

    public EntityBase Source { get; set; }

    public EntityBase Target { get; set; }

    public bool HasRemappedValue { get; set; }

    public object RemappedValue { get; set; }
}
