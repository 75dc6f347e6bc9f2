/*
 * The single LiteDB record holding all virtual device selection entries; FetchUserSettings creates
 * it when absent.
 */
using System.Collections.Generic;
using LiteDB;

namespace Daltetia.Session.Providers
{
    [System.Serializable]
    public sealed class UserVirtualDeviceSelectionStateLiteDb
    {
        public ObjectId Id { get; set; }

        public List<VirtualDeviceSelectionStateLiteDb> Items { get; set; }
    }
}
