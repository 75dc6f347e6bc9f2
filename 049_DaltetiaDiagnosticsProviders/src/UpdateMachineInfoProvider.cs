using System;
using LiteDB;

namespace Daltetia.Diagnostics.Providers
{
    /// <summary>
    /// Writes this machine's operating system details into the log database, updating the record
    /// of the same machine name.
    /// </summary>
    internal sealed class UpdateMachineInfoProvider
    {
        public void Execute(ILiteDatabase db)
        {
            var col = db.GetCollection<MachineInfo>();
            var info = col.FindOne(i => i.MachineName == Environment.MachineName) ?? new MachineInfo();
            info.MachineName = Environment.MachineName;
            info.Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
            info.ProcessorCount = Environment.ProcessorCount;
            info.Platform = Environment.OSVersion.Platform;
            info.VersionString = Environment.OSVersion.VersionString;
            info.TimeStamp = DateTime.Now;
            col.Upsert(info);
        }
    }
}
