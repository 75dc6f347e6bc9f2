/*
 * Defines the LiteDB record for one group's session settings: last access time, number, position,
 * name, color, visibility, mixer position, equalizer curve states, master gain, delay and mute,
 * and its members and provisional members. The three master values are nullable, so a record can
 * leave any of them unset.
 */
using System;
using System.Collections.Generic;
using LiteDB;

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

		public List<GroupBellCurveParamsState> BellCurves { get; set; }

		public GroupHighShelfFirCurveParamsState HighShelfCurve { get; set; }

		public List<GroupLowShelfCurveParamsState> LowShelfCurves { get; set; }

		public double? MasterGain { get; set; }

		public double? MasterDelayTime { get; set; }

		public bool? IsMasterMuted { get; set; }

		public List<GroupMemberSessionInfo> Members { get; set; }

		public List<GroupMemberSessionInfo> ProvisionalMembers { get; set; }
	}
}
