/*
 * Describes one OEM by id, type, name, URL and notes, plus the device models it supports.
 */
using System.Collections.Generic;

namespace Daltetia.Branding
{
    public interface IOemInfo
    {
        string Id { get; }

        OemType OemType { get; }

        string Notes { get; }

        string OemName { get; }

        IEnumerable<ISupportedDeviceModel> SupportedModels { get; }

        string Url { get; }
    }
}
