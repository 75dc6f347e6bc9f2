/*
 * Serializable holder that pairs a device model number and an interface number with the list of
 * entities belonging to that combination.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("Model:{ModelNumber}, Interface:{InterfaceNumber}")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class DeviceInterface
    {
        public int InterfaceNumber { get; set; }

        public int ModelNumber { get; set; }

        public List<EntityBase> Entities { get; set; }
    }
}
