using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Session.Providers
{
    /// <summary>
    /// Session state for one speaker group. Every setter and Set method raises the altered callback
    /// only when a stored value actually changes, so the owner is not told about assignments that
    /// change nothing.
    /// </summary>
    [DebuggerDisplay("{Name} - Group #{Number}  Position (x,y) = ({X}, {Y})")]
    sealed internal class GroupSessionInfo:IGroupSessionInfo
    {
        /// <summary>
        /// Never null from the parameterless constructor, which installs a no-op, so setters can
        /// call it without a check.
        /// </summary>
        private readonly Action _altered;
        private double _x;
        private double _y;
        private string _name;
        private bool _isVisible;
        private string _color;
        private int _mixerPosition;
        private List<GroupBellCurveParamsState> _bellCurves;
        private GroupHighShelfFirCurveParamsState _highShelfCurve;
        private List<GroupLowShelfCurveParamsState> _lowShelfCurves;
        private double? _masterGain;
        private double? _masterDelayTime;
        private bool? _isMasterMuted;
        private List<GroupMemberSessionInfo> _members;
        private List<GroupMemberSessionInfo> _provisionalMembers;

        /// <summary>
        ///     Gets or sets the Group's Number
        /// </summary>
        public int Number { get; set; }
        
        /// <summary>
        /// Gets or sets the x-coordinate value of the object location.
        /// </summary>
        public double X
        {
            get { return _x; }
            set
            {
                // Exact equality on the double: any difference, however small, counts as a change
                // and raises _altered.
                if (_x == value)
                    return;

                _x = value;
                _altered();
            }
        }

        /// <summary>
        /// Gets or sets the y-coordinate value of the object location.
        /// </summary>
        public double Y
        {
            get { return _y; }
            set
            {
                if (_y == value)
                    return;

                _y = value;
                _altered();
            }
        }

        /// <summary>
        ///     Gets or sets the name of the group
        /// </summary>
        /// <value>the group's name.</value>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;

                _name = value;
                _altered();
            }
        }

        /// <summary>
        ///     Gets or sets the Color.
        /// </summary>
        /// <value>the group's color.</value>
        public string Color
        {
            get { return _color; }
            set
            {
                // Ordinal, case-sensitive comparison, so a colour that differs only in letter case
                // still counts as a change.
                if (string.Equals(_color, value))
                    return;

                _color = value;
                _altered();
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                _altered();
            }
        }

        /// <summary>
        /// Gets or sets the mixer position. If &lt; 0, show the strip at the beginning of the list, otherwise show in ascending order.
        /// </summary>
        /// <value>The mixer position.</value>
        public int MixerPosition
        {
            get { return _mixerPosition; }
            set
            {
                if (_mixerPosition == value)
                    return;
                _mixerPosition = value;
                _altered();
            }
        }




        /// <summary>
        /// The bell curve states.
        /// </summary>
        /// <value>The bell curves.</value>
        public List<GroupBellCurveParamsState> BellCurves
        {
            get { return _bellCurves; }
            set
            {
                // Reference comparison. Assigning a different list with identical contents raises
                // _altered. Adding to or removing from the current list in place never does.
                if (_bellCurves == value)
                    return;
                _bellCurves = value;
                _altered();
            }
        }

        /// <summary>
        /// The High shelf curve.
        /// </summary>
        /// <value>The high shelf curve.</value>
        public GroupHighShelfFirCurveParamsState HighShelfCurve
        {
            get { return _highShelfCurve; }
            set
            {
                if (_highShelfCurve == value)
                    return;
                _highShelfCurve = value;
                _altered();
            }
        }

        /// <summary>
        /// The Low shelf curves plural.
        /// </summary>
        /// <value>The low shelf curves.</value>
        public List<GroupLowShelfCurveParamsState> LowShelfCurves
        {
            get { return _lowShelfCurves; }
            set
            {
                if (_lowShelfCurves == value)
                    return;
                _lowShelfCurves = value;
                _altered();
            }
        }

        /// <summary>
        /// Gets or sets the master gain. Set this value to <c>null</c> to upgrade the serialized DB.
        /// </summary>
        /// <value>The master gain.</value>
        public double? MasterGain
        {
            get { return _masterGain; }
            set
            {
                // Lifted nullable comparison: null to a value, or a value to null, counts as a
                // change, while null against null does not.
                if (_masterGain == value)
                    return;
                _masterGain = value;
                _altered();
            }
        }

        /// <summary>
        /// Gets or sets the master delay time (samples). Set this value to <c>null</c> to upgrade the serialized DB.
        /// </summary>
        /// <value>The master delay time.</value>
        public double? MasterDelayTime
        {
            get { return _masterDelayTime; }
            set
            {
                if (_masterDelayTime == value)
                    return;
                _masterDelayTime = value; 
                _altered();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether AOG of this instance is muted. Set this value to <c>null</c> to upgrade the serialized DB.
        /// </summary>
        /// <value><c>true</c> if this instance is master muted; otherwise, <c>false</c>.</value>
        public bool? IsMasterMuted
        {
            get { return _isMasterMuted; }
            set
            {
                if (_isMasterMuted == value)
                    return;
                _isMasterMuted = value;
                _altered();
            }
        }

        /// <summary>
        /// Writes all three master strip values and raises _altered at most once, instead of once
        /// per property as the separate setters would. None of the three is null afterwards.
        /// </summary>
        public void SetStripState(double masterGain, double masterDelayTime, bool isMasterMuted)
        {
            var dirty = false;

            // A null field compared with a value is unequal, so an upgraded record with no stored
            // gain is always filled in here.
            if(_masterGain != masterGain)
            {
                _masterGain = masterGain;
                dirty = true;
            }

            if(_masterDelayTime != masterDelayTime)
            {
                _masterDelayTime = masterDelayTime;
                dirty = true;
            }

            if(_isMasterMuted != isMasterMuted)
            {
                _isMasterMuted = isMasterMuted;
                dirty = true;
            }

            if (dirty)
                _altered();
        }

        /// <summary>
        /// Same single-notification pattern as SetStripState for the three curve sets, again
        /// comparing by reference, so a list edited in place is not detected.
        /// </summary>
        public void SetCurves(List<GroupBellCurveParamsState> bellCurves,
                              GroupHighShelfFirCurveParamsState highShelfCurve,
                              List<GroupLowShelfCurveParamsState> lowShelfCurves)
        {
            var dirty = false;

            if(_bellCurves != bellCurves)
            {
                _bellCurves = bellCurves;
                dirty = true;
            }

            if(_highShelfCurve != highShelfCurve)
            {
                _highShelfCurve = highShelfCurve;
                dirty = true;
            }

            if(_lowShelfCurves != lowShelfCurves)
            {
                _lowShelfCurves = lowShelfCurves;
                dirty = true;
            }

            if(dirty)
                _altered();
        }

        /// <summary>
        /// Gets or sets the members.
        /// </summary>
        /// <value>The members.</value>
        public List<GroupMemberSessionInfo> Members
        {
            get { return _members; }
            set
            {
                if(_members == value) return;
                _members = value;
                _altered();
            }
        }

        /// <summary>
        /// Has the same effect as assigning the Members property.
        /// </summary>
        public void SetMembers(List<GroupMemberSessionInfo> members)
        {
            if (_members == members)
                return;
            
            _members = members;

            _altered();
        }

        /// <summary>
        /// Gets or sets the provisional member store. This is a temporary holding place that is not automatically persisted to the serialized DB.
        /// </summary>
        /// <value>The provisional members.</value>
        public List<GroupMemberSessionInfo> ProvisionalMembers
        {
            get { return _provisionalMembers; }
            set
            {
                if(_provisionalMembers == value) return;
                _provisionalMembers = value;
                _altered();
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GroupSessionInfo" /> class.
        /// </summary>
        public GroupSessionInfo()
        {
            _altered = () => { };
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GroupSessionInfo" /> class.
        /// </summary>
        /// <param name="initialValues">The <see cref="GroupSessionInfoConfigItemLiteDb" /> from which this instance will be initialized.</param>
        /// <param name="altered">The <see cref="Action" /> that will be invoked when the instance is altered.</param>
        internal GroupSessionInfo(GroupSessionInfoConfigItemLiteDb initialValues,
                                  Action altered)
        {
            // Fields are assigned directly rather than through the setters, so loading from the
            // database never raises _altered. The lists are shared with initialValues, not copied,
            // so in-place edits through either object show up in both.
            _altered = altered;
            
            _x = initialValues.X;
            _y = initialValues.Y;
            _name = initialValues.Name;
            Number = initialValues.Number;
            _color = initialValues.Color;
            _isVisible = initialValues.IsVisible;
            _mixerPosition = initialValues.MixerPosition;
            _bellCurves = initialValues.BellCurves;
            _highShelfCurve = initialValues.HighShelfCurve;
            _lowShelfCurves = initialValues.LowShelfCurves;
            _masterGain = initialValues.MasterGain;
            _masterDelayTime = initialValues.MasterDelayTime;
            _isMasterMuted = initialValues.IsMasterMuted;
            _members = initialValues.Members;
            _provisionalMembers = initialValues.ProvisionalMembers;
        }
    }
}
