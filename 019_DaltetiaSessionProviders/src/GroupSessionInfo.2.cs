/*
 * Holds one mixer group's layout, name, colour, visibility and filter curves. Every setter except
 * Number calls the injected callback, but only when the value actually changes, so the owner
 * learns of edits without polling. The internal constructor loads stored values straight into the
 * fields, so building an instance fires no callback. SetCurves replaces all three curve sets with
 * at most one callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.Session.Providers
{
    [DebuggerDisplay("{Name} - Group #{Number}  Position (x,y) = ({X}, {Y})")]
    internal sealed class GroupSessionInfo : IGroupSessionInfo
    {
        /// <summary>
        /// Change callback shared by every setter; the parameterless constructor makes it a no-op,
        /// so it is never null.
        /// </summary>
        readonly Action _altered;
        double _x;
        double _y;
        string _name;
        bool _isVisible;
        string _color;
        int _mixerPosition;
        List<GroupBellCurveParamsState> _bellCurves;
        GroupHighShelfFirCurveParamsState _highShelfCurve;
        List<GroupLowShelfCurveParamsState> _lowShelfCurves;

        #region IGroupSessionInfo Members

        /// <summary>
        /// Number has no change check and raises no callback; it is the group's identity, 1 to 12
        /// when seeded by the bootstrap.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Doubles are compared exactly, so any tiny move such as 20.0 to 20.0000001 still counts
        /// as a change.
        /// </summary>
        public double X { get => _x; set { if (_x != value) { _x = value; _altered(); } } }

        public double Y { get => _y; set { if (_y != value) { _y = value; _altered(); } } }

        public string Name
        {
            get => _name;

            set
            {
                if (_name != value)
                {
                    _name = value;
                    _altered();
                }
            }
        }

        public string Color
        {
            get => _color;

            set
            {
                // Ordinal string comparison that treats two nulls as equal, so setting null over
                // null raises nothing.
                if (!string.Equals(_color, value))
                {
                    _color = value;
                    _altered();
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;

            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    _altered();
                }
            }
        }

        public int MixerPosition
        {
            get => _mixerPosition;

            set
            {
                if (_mixerPosition != value)
                {
                    _mixerPosition = value;
                    _altered();
                }
            }
        }

        public List<GroupBellCurveParamsState> BellCurves
        {
            get => _bellCurves;

            set
            {
                // Only a different list instance counts as a change; adding to or editing the
                // current list in place never calls the callback.
                if (!ReferenceEquals(_bellCurves, value))
                {
                    _bellCurves = value;
                    _altered();
                }
            }
        }

        public GroupHighShelfFirCurveParamsState HighShelfCurve
        {
            get => _highShelfCurve;

            set
            {
                if (!ReferenceEquals(_highShelfCurve, value))
                {
                    _highShelfCurve = value;
                    _altered();
                }
            }
        }

        public List<GroupLowShelfCurveParamsState> LowShelfCurves
        {
            get => _lowShelfCurves;

            set
            {
                if (!ReferenceEquals(_lowShelfCurves, value))
                {
                    _lowShelfCurves = value;
                    _altered();
                }
            }
        }

        /// <summary>
        /// Each reference is compared the same way as in the single setters, but the callback runs
        /// once even when all three curve sets change.
        /// </summary>
        public void SetCurves(List<GroupBellCurveParamsState> bellCurves, GroupHighShelfFirCurveParamsState highShelfCurve, List<GroupLowShelfCurveParamsState> lowShelfCurves)
        {
            var changed = false;

            if (!ReferenceEquals(_bellCurves, bellCurves))
            {
                _bellCurves = bellCurves;
                changed = true;
            }

            if (!ReferenceEquals(_highShelfCurve, highShelfCurve))
            {
                _highShelfCurve = highShelfCurve;
                changed = true;
            }

            if (!ReferenceEquals(_lowShelfCurves, lowShelfCurves))
            {
                _lowShelfCurves = lowShelfCurves;
                changed = true;
            }

            if (changed)
            {
                _altered();
            }
        }

        #endregion

        public GroupSessionInfo()
        {
            _altered = () => { };
        }

        /// <summary>
        /// Fields are assigned directly rather than through the properties so loading stored values
        /// does not report a change.
        /// </summary>
        internal GroupSessionInfo(GroupSessionInfoConfigItemLiteDb initialValues, Action altered)
        {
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
        }
    }
}
