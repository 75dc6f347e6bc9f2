/*
 * Archive intent record that adds interface and model numbers to the ArchiveIntentBaseLiteDb
 * fields; marked serializable.
 */
using System;
using Daltetia.Diagnostics;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.IO.File.Providers
{
    [Serializable]
    public sealed class DeviceCloneSettingsIntentionLiteDb : ArchiveIntentBaseLiteDb
    {
        public int InterfaceNo { get; set; }
        public int ModelNo { get; set; }
    }
}
