/*
 * LiteDB document holding a list of DeviceChannelEqToggleSessionInfoLiteDb records under one
 * ObjectId.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class AllEqToggleSessionInfoLiteDb
    {
        public ObjectId Id { get; set; }
        public List<DeviceChannelEqToggleSessionInfoLiteDb> Items { get; set; }
    }
}
