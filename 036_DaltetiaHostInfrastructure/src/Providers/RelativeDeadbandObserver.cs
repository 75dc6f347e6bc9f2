/*
 * Rebroadcasts deadband values to subscribers, once generically over any argument type and once
 * fixed to RelativeGainDeadband. Each raises RelativeDeadbandChanged with itself as sender, and
 * does nothing without subscribers.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public class RelativeDeadbandObserver<TRelativeValueEvent> : IRelativeDeadbandObserver<TRelativeValueEvent>
    {
        public event EventHandler<TRelativeValueEvent> RelativeDeadbandChanged;
        public void OnDeadbandChanged(TRelativeValueEvent args)
        {
            RelativeDeadbandChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Behaves like RelativeDeadbandObserver with RelativeGainDeadband as the argument type, but as
    /// a separate non-generic class.
    /// </summary>
    public class RelativeGainDeadbandObserver : IRelativeDeadbandObserver<RelativeGainDeadband>
    {
        public event EventHandler<RelativeGainDeadband> RelativeDeadbandChanged;
        public void OnDeadbandChanged(RelativeGainDeadband args)
        {
            RelativeDeadbandChanged?.Invoke(this, args);
        }
    }
}
