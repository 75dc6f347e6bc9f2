/*
 * Stored form of one EQ toggle entry: an integer key, a name, a lock flag, and the current and
 * reset curve parameter states.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class EqToggleSessionInfoLiteDb
    {
        public int Key { get; set; }
        public string Name { get; set; }
        public bool IsLocked { get; set; }
        public IEnumerable<EqTogglingCurveParamsStateBase> CurveStates { get; set; }
        public IEnumerable<EqTogglingCurveParamsStateBase> ResetCurveStates { get; set; }
    }
}
