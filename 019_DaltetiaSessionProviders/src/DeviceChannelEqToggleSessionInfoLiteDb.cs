/*
 * Stored form of one device channel's EQ toggle state. Items starts as an empty list, so a new
 * record has no entries rather than null.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class DeviceChannelEqToggleSessionInfoLiteDb
    {
        public string Key { get; set; }
        public DateTime LastAccessedOn { get; set; }
        public int ChannelNumber { get; set; }
        public int DeviceHandle { get; set; }
        public int SelectedId { get; set; }
        public IEnumerable<EqToggleSessionInfoLiteDb> Items { get; set; } = new List<EqToggleSessionInfoLiteDb>();
    }
}
