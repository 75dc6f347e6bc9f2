/*
 * Stored document for the rack location name map; Id and the map are initialized, so a new
 * instance has no null members.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class RackLocationSessionInfoLiteDb
    {
        public ObjectId Id { get; set; } = new ObjectId();

        public Dictionary<string, string> RackLocationNameMap { get; set; } = new Dictionary<string, string>();
    }
}
