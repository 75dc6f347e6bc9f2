/*
 * Two plain publishers of deadband changes, one generic over the event payload and one fixed to
 * RelativeGainDeadband. Calling OnDeadbandChanged raises the event with the observer as sender and
 * does nothing when no handler is attached.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public class RelativeDeadbandObserver<TRelativeValueEvent> : IRelativeDeadbandObserver<TRelativeValueEvent>
    {
        #region Event
        public event EventHandler<TRelativeValueEvent> RelativeDeadbandChanged;
        #endregion

        #region Methods
        public void OnDeadbandChanged(TRelativeValueEvent args)
        {
            RelativeDeadbandChanged?.Invoke(this, args);
        }
        #endregion
    }

    public class RelativeGainDeadbandObserver : IRelativeDeadbandObserver<RelativeGainDeadband>
    {
        #region Events
        public event EventHandler<RelativeGainDeadband> RelativeDeadbandChanged;
        #endregion

        #region Methods
        public void OnDeadbandChanged(RelativeGainDeadband args)
        {
            RelativeDeadbandChanged?.Invoke(this, args);
        }
        #endregion
    }
}
