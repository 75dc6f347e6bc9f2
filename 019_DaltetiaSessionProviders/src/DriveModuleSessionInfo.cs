/*
 * Holds a drive module's position under a fixed string key, seeded from a
 * DriveModuleSessionInfoLiteDb. It reports each real change through a callback given at
 * construction. X, Y and SetPosition call that callback only when a coordinate actually differs,
 * so the owner is not notified of assignments that leave the position unchanged.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Session.Providers
{
    [DebuggerDisplay("{Name} - Group #{Number}  Position (x,y) = ({X}, {Y})")]
    internal sealed class DriveModuleSessionInfo : IDriveModuleSessionInfo
    {
        /// <summary>
        /// Receives this instance after any position change. It is never called during
        /// construction.
        /// </summary>
        private readonly Action<DriveModuleSessionInfo> _altered;
        private double _x;
        private double _y;

        private readonly string _key;

        public string Key => _key;

        public double X
        {
            get => _x;
            internal set
            {
                if (_x != value)
                {
                    _x = value;
                    _altered(this);
                }
            }
        }

        public double Y
        {
            get => _y;
            set
            {
                if (_y != value)
                {
                    _y = value;
                    _altered(this);
                }
            }
        }

        public void SetPosition(double x, double y)
        {
            // The change is decided before the fields are overwritten. SetPosition then calls the
            // callback once for a move on both axes, where setting X and Y separately would call
            // it twice.
            var changed = _x != x || _y != y;
            _x = x;
            _y = y;
            if (changed)
            {
                _altered(this);
            }
        }

        /// <summary>
        /// Copies the key and coordinates from the stored record and keeps no reference to it, so
        /// later edits here do not touch that record.
        /// </summary>
        internal DriveModuleSessionInfo(DriveModuleSessionInfoLiteDb initialValues, System.Action<DriveModuleSessionInfo> altered)
        {
            _key = initialValues.Key;
            _altered = altered;
            _x = initialValues.X;
            _y = initialValues.Y;
        }
    }
}
