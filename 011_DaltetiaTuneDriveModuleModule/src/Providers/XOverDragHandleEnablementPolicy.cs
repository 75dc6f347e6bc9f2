/*
 * Decides whether the crossover curve's high-pass or low-pass label can be dragged, which is
 * allowed only when both the frequency and shape hide values are at or below the current user's
 * hide level. Each policy writes that result onto its curve label at construction. It then
 * re-evaluates whenever either hide value raises PropertyChanged or the security session changes.
 * The high-pass policy wraps re-evaluation in SafeGuiInvoker.TryInvoke, while the low-pass one
 * calls Evaluate directly on the raising thread. Disposing detaches all three handlers; until
 * then, the SessionChanged subscription keeps a reference to the policy.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Security;
using Daltetia.Tune.Charting.Curves;
using System;
using System.ComponentModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// Reports whether a curve's drag handle may currently be moved.
    /// </summary>
    internal interface ICurveDragHandleEnablementPolicy
    {
        bool IsDraggable { get; }
    }

    internal sealed class XOverHighPassDragHandleEnablementPolicy : ICurveDragHandleEnablementPolicy, IDisposable
    {
        private HpfHideFrequency _freqHide;
        private HpfHideShape _shapeHide;
        private XOverCurveViewModel _curve;

        /// <summary>
        /// IsDraggable needs only the hide values, so the label can be set before _curve is stored.
        /// Both hide arguments must be non-null, or subscribing to their PropertyChanged throws.
        /// </summary>
        public XOverHighPassDragHandleEnablementPolicy(XOverCurveViewModel curve, HpfHideFrequency highPassFreqHide, HpfHideShape highPassShapeHide)
        {
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
            _freqHide = highPassFreqHide;
            _shapeHide = highPassShapeHide;
            _freqHide.PropertyChanged += Changed;
            _shapeHide.PropertyChanged += Changed;
            curve.HighPass.CurveLabel.IsDragable = IsDraggable;
            _curve = curve;
        }

        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
				Evaluate();
			}, true);
        }

        void Changed(object sender, PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                Evaluate();
			}, true);
        }

        /// <summary>
        /// Example: with HideLevel 2, hide values 1 and 2 give true, while 1 and 3 give false
        /// because 3 exceeds the level.
        /// </summary>
        public bool IsDraggable => _freqHide.Value <= CurrentUserSecuityPrincipal.HideLevel && _shapeHide.Value <= CurrentUserSecuityPrincipal.HideLevel;

        private void Evaluate()
        {
            _curve.HighPass.CurveLabel.IsDragable = IsDraggable;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Handlers are detached only when disposing is true, and the flag turns every later call
        /// into a no-op. _shapeHide is detached under the same check as _freqHide because the
        /// constructor sets both together.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
					if (_freqHide is not null)
					{
						_freqHide.PropertyChanged -= Changed;
						_shapeHide.PropertyChanged -= Changed;
					}

					CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
				}

                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation, so callers must go through IDisposable to dispose. The class
        /// declares no finalizer, so SuppressFinalize changes nothing observable here.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    internal sealed class XOverLowPassDragHandleEnablementPolicy : ICurveDragHandleEnablementPolicy, IDisposable
    {
        private LpfHideFrequency _freqHide;
        private LpfHideShape _shapeHide;
        private XOverCurveViewModel _curve;

        /// <summary>
        /// Mirrors the high-pass constructor, but for the LowPass label and the low-pass hide
        /// values.
        /// </summary>
        public XOverLowPassDragHandleEnablementPolicy(XOverCurveViewModel curve, LpfHideFrequency lowPassFreqHide, LpfHideShape lowPassShapeHide)
        {
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
            _freqHide = lowPassFreqHide;
            _shapeHide = lowPassShapeHide;
            _freqHide.PropertyChanged += Changed;
            _shapeHide.PropertyChanged += Changed;
            curve.LowPass.CurveLabel.IsDragable = IsDraggable;
            _curve = curve;
        }

        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            Evaluate();
        }

        void Changed(object sender, PropertyChangedEventArgs e)
        {
            Evaluate();
        }

        public bool IsDraggable => _freqHide.Value <= CurrentUserSecuityPrincipal.HideLevel && _shapeHide.Value <= CurrentUserSecuityPrincipal.HideLevel;

        private void Evaluate()
        {
            _curve.LowPass.CurveLabel.IsDragable = IsDraggable;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
					if (_freqHide is not null)
					{
						_freqHide.PropertyChanged -= Changed;
						_shapeHide.PropertyChanged -= Changed;
					}

					CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
				}

				disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
