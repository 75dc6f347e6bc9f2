/*
 * Serializable record of a drive module's key, position and last access time.
 * DriveModuleSessionInfo is seeded from it.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Session.Providers
{
    [Serializable]
    [DebuggerDisplay("{Key,nq}  (x,y)=({X}, {Y}), {LastAccessedOn}")]
    public sealed class DriveModuleSessionInfoLiteDb
    {
        public DateTime LastAccessedOn { get; set; }
        public string Key { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
