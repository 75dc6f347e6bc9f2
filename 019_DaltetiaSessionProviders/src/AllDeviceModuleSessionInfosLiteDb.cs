/*
 * LiteDB document holding a list of DriveModuleSessionInfoLiteDb entries under one ObjectId.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class AllDeviceModuleSessionInfosLiteDb
    {
        public ObjectId Id { get; set; }

        public List<DriveModuleSessionInfoLiteDb> Items { get; set; }
    }
}
