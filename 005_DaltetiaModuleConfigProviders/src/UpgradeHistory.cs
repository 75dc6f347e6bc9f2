/*
 * LiteDB document keyed by an integer Id that holds upgrade history items, starting with an empty
 * list.
 */
using LiteDB;
using System.Collections.Generic;
namespace Daltetia.ModuleConfig.Providers {
    public sealed class UpgradeHistory {
        [BsonId]
        public int Id { get; set; }
        public List<DatabaseUpgradeHistoryItem> Items { get; set; }
        public UpgradeHistory() {
            Items = new List<DatabaseUpgradeHistoryItem>();
        }
    }
}
