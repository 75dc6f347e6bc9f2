/*
 * LiteDB document holding a list of GroupSessionInfoConfigItemLiteDb entries with an ObjectId.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class AllGroupInfosLiteDb
    {
        public ObjectId Id { get; set; }
        public List<GroupSessionInfoConfigItemLiteDb> Items { get; set; }
    }
}
