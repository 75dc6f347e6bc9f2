/*
 * Describes one OEM by id, name, URL and notes, together with its indexed component names.
 */
using System.Collections.Generic;

namespace Daltetia.Branding
{
    public interface IOemComponentName
    {
        string Id { get; }

        string OemName { get; }

        string Url { get; }

        string Notes { get; }

        IEnumerable<IComponentNameInfo> ComponentNames { get; }
    }
}
