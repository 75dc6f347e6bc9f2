/*
 * Keeps one summed group EQ curve present in a shared thumbnail curve collection only while a
 * channel's contribution model reports that groups are contributing. The constructor adds the
 * curve at once if the model is already contributing, then follows the Contributing and Withdrawn
 * events to add or remove it. All collection changes go through an invoker, which defaults to the
 * GUI-thread helper. Dispose unsubscribes, detaches the curve's frequency response from the model,
 * removes the curve and disposes it.
 */
using System;
using System.Collections.ObjectModel;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupEqThumbnailCurveOverlay
        : IDisposable
    {
        private readonly ObservableCollection<ThumbnailResponseCurveBase> _curves;
        private readonly IInputChannelGroupsContributionModel _contribution;
        private readonly SumEqThumbnailCurve _groupCurve;
        private readonly Action<Action> _invoker;
        private bool _isDisposed;

        public GroupEqThumbnailCurveOverlay(ObservableCollection<ThumbnailResponseCurveBase> curves, IInputChannelGroupsContributionModel contribution, SumEqThumbnailCurve groupCurve, Action<Action> invoker = null)
        {
            _curves = curves;
            _contribution = contribution;
            _groupCurve = groupCurve;
            // Tests can pass a direct invoker such as a => a() so that changes run on the calling
            // thread.
            _invoker = invoker ?? InvokeOnGuiThread;

            // With a null model or a null curve the overlay subscribes to nothing, and Dispose
            // later does nothing beyond setting the flag.
            if (!IsSupported)
            {
                return;
            }

            // Covers a channel that already belongs to a group before the overlay exists, because
            // its Contributing event has already fired.
            if (_contribution.IsContributing)
            {
                Show();
            }

            _contribution.Contributing += Contribution_Contributing;
            _contribution.Withdrawn += Contribution_Withdrawn;
        }

        private bool IsSupported => (_contribution != null) && (_groupCurve != null);

        public void Dispose()
        {
            // A second Dispose returns here, so the curve is never disposed twice.
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            if (!IsSupported)
            {
                return;
            }

            _contribution.Contributing -= Contribution_Contributing;
            _contribution.Withdrawn -= Contribution_Withdrawn;
            _contribution.Detach(_groupCurve.FrequencyResponse);
            Hide();
            _groupCurve.DisposeOf();
        }

        private void Contribution_Contributing(object sender, EventArgs e)
        {
            Show();
        }

        private void Contribution_Withdrawn(object sender, EventArgs e)
        {
            Hide();
        }

        private void Show()
        {
            _invoker(() =>
            {
                // The check keeps repeated Contributing events from adding the same curve twice.
                if (!_curves.Contains(_groupCurve))
                {
                    _curves.Add(_groupCurve);
                }
            });
        }

        private void Hide()
        {
            _invoker(() =>
            {
                _curves.Remove(_groupCurve);
            });
        }

        private static void InvokeOnGuiThread(Action action)
        {
            SafeGuiInvoker.TryInvoke(action, true);
        }
    }
}
