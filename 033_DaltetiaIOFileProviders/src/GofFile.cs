/*
 * Top-level object holding a format version, creation details and the device list.
 */
using System.Collections.Generic;

namespace Daltetia.IO.File.Providers
{
    public class GofFile
    {
        public int FormatVersion { get; set; }
        public Created Created { get; set; }
        public List<Device> Devices { get; set; }
    }
}
