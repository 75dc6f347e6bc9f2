/*
 * Holds a device preset as a sequence of object/method/value items, with an output count, flag and
 * spare bytes and an OEM name. It also declares an exception type with no members.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    public sealed class DevicePresetData
    {
        public IEnumerable<GarsanixObjectMethodNumber> Items
        {
            get; set;
        }

        public int OutputCount
        {
            get; set;
        }

        public byte Flags
        {
            get;
            set;
        }

        public byte Spare { get; set; }
        public string OemName { get; set; }
    }

    /// <summary>
    /// Declares no members, so it only tells its catch sites apart from a plain Exception.
    /// </summary>
    public sealed class DevicePresetDataNullException
        : Exception
    {
    }
}
