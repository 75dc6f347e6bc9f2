/*
 * Holds a mutable session copy of one EQ toggle entry, keyed by an integer that only this assembly
 * can reassign. Fields are copied from the stored record on construction. SetEqToggle replaces all
 * four non-key fields together.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    sealed class EqToggleSessionInfo : IEqToggleSessionInfo
    {
        readonly Action<EqToggleSessionInfo> _altered;

        public int Key { get; internal set; }
        public string Name { get; set; }
        public bool IsLocked { get; set; }
        public IEnumerable<EqTogglingCurveParamsStateBase> CurveStates { get; set; }
        public IEnumerable<EqTogglingCurveParamsStateBase> ResetCurveStates { get; set; }

        internal EqToggleSessionInfo(EqToggleSessionInfoLiteDb initialValues)
        {
            Key = initialValues.Key;
            Name = initialValues.Name;
            IsLocked = initialValues.IsLocked;
            CurveStates = initialValues.CurveStates;
            ResetCurveStates = initialValues.ResetCurveStates;
        }

        /// <summary>
        /// The curve state sequences are kept by reference, so later changes to the caller's
        /// collections show through here.
        /// </summary>
        public void SetEqToggle(string name, bool isLocked, IEnumerable<EqTogglingCurveParamsStateBase> curveStates, IEnumerable<EqTogglingCurveParamsStateBase> resetCurveStates)
        {
            Name = name;
            IsLocked = isLocked;
            CurveStates = curveStates;
            ResetCurveStates = resetCurveStates;
        }
    }
}
