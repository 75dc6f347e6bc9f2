/*
 * Serializable record of one group's saved session state: last access time, number, position,
 * name, color, visibility, mixer slot and its bell, high-shelf and low-shelf curve parameters.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class GroupSessionInfoConfigItemLiteDb
    {
        public DateTime LastAccessedOn { get; set; }
        public int Number { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public bool IsVisible { get; set; }
        public int MixerPosition { get; set; }
        /// <summary>
        /// These list properties start as null until assigned, so readers must handle a missing
        /// list.
        /// </summary>
        public List<GroupBellCurveParamsState> BellCurves { get; set; }
        public GroupHighShelfFirCurveParamsState HighShelfCurve { get; set; }
        public List<GroupLowShelfCurveParamsState> LowShelfCurves { get; set; }
	}
}
