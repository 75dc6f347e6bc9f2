/*
 * Decides whether a set of controls should be shown or hidden for the current user, then calls
 * back into the host to apply the result. The host assigns FetchState, MakeVisible, MakeHidden and
 * DeviceOemId. Evaluation runs on demand through Evaluate, and also whenever the static
 * CurrentUserSecuityPrincipal raises SessionChanged. Dispose detaches from that static event and
 * drops the callbacks.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Security
{
    [Export(typeof(HideLevelEvaluatorProvider))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public sealed class HideLevelEvaluatorProvider : IDisposable
    {
        /// <summary>
        /// Supplies the hide levels configured for the controls; a null or empty result makes
        /// EvaluateHides throw.
        /// </summary>
        public Func<int[]> FetchState;

        public Action MakeHidden;
        public Action MakeVisible;

        /// <summary>
        /// The device id, the oem assigned machine shipped id.
        /// </summary>
        public string DeviceOemId;
        private bool disposedValue;

        internal HideLevelEvaluatorProvider()
        {
            // Subscribing to a static event keeps this instance reachable until Dispose removes
            // the handler.
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
        }

        void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            // Session changes that arrive before the principal has started, or before FetchState
            // is assigned, are ignored rather than thrown, unlike Evaluate.
            if (!CurrentUserSecuityPrincipal.IsStarted || FetchState == null)
                return;
            EvaluateHides();
        }

        /// <summary>
        /// Re-evaluate control visibilities
        /// </summary>
        public void Evaluate()
        {
            if (!CurrentUserSecuityPrincipal.IsStarted)
            {
                throw new InvalidOperationException(Properties.Resources.String9);
            }
            EvaluateHides();
        }

        internal void EvaluateHides()
        {
            var states = FetchState();
            if (states == null || states.Length == 0)
            {
                // No hide state is available.
                throw new InvalidOperationException(Properties.Resources.String12);
            }
            var makeVisible = false;
            // Only positive levels count as restrictions, and duplicates are dropped; for example
            // {0, 3, -1, 3, 5} becomes {3, 5}.
            var stateItems = states.Where(i => i > 0).Distinct().ToList();
            if (CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.DefaultUser)
            {
                makeVisible = !stateItems.Any(); // No hide state restrictions has been set for 'default' user
            }
            else
            {
                if (string.IsNullOrWhiteSpace(DeviceOemId))
                {
                    // the unique device id must be provided
                    throw new ArgumentNullException(Properties.Resources.DeviceOemIdExpectedExMsg);
                }
                if (stateItems.Any())
                {
                    // determine user hide state
                    var state = stateItems.Min();
                    // The lowest restriction governs. With {3, 5}, the controls show only if the
                    // user's HideLevel is at least 3 and DeviceOemId equals the principal's
                    // AccountId.
                    makeVisible = state <= CurrentUserSecuityPrincipal.HideLevel && this.DeviceOemId == CurrentUserSecuityPrincipal.AccountId;
                }
                else
                {
                    // No hide state restrictions has been set for authorised user thus has access to all controls
                    makeVisible = true;
                }
            }

            // Either callback may be null, in which case nothing happens for that outcome.
            if (makeVisible)
            {
                if (MakeVisible != null)
                {
                    MakeVisible();
                }
            }
            else
            {
                if (MakeHidden != null)
                {
                    MakeHidden();
                }
            }
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Clearing the delegates releases the references to host objects.
                    MakeVisible = null;
                    MakeHidden = null;
                    FetchState = null;
                    CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
