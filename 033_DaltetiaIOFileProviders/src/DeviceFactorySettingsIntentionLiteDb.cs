/*
 * Serializable intent record with interface and model numbers;
 * DeviceFactorySettingsWriterLiteDbProvider inserts one at the start of each Save.
 */
using System;
using Daltetia.Diagnostics;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.IO.File.Providers
{
    [Serializable]
    public sealed class DeviceFactorySettingsIntentionLiteDb : ArchiveIntentBaseLiteDb
    {
        public int InterfaceNo { get; set; }
        public int ModelNo { get; set; }
    }
}
