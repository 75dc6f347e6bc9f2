/*
 * Applies one offset to a group of registered double values, each measured from its own memorized
 * snapshot rather than its current value. Callers register pairs of a value entity and a hide
 * entity from the same device, then call Memorize, then ApplyAll any number of times, and finish
 * with Recall to write the snapshots back or with Completed to keep the applied values. Items that
 * the concealed provider reports as hidden are skipped by ApplyAll. Memorize, ApplyAll, Recall,
 * Completed and Clear run under one lock.
 */
using System.Linq;
using System.ComponentModel.Composition;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class RelativeDoubleValueApplicator<TValueEntity, THideEntity>
        : Prism.Mvvm.BindableBase
        where TValueEntity : Daltetia.Data.EntityBase
        where THideEntity : Daltetia.Data.EntityBase
    {
        /// <summary>
        /// Parse is applied twice: once to the incoming offset and again to each sum of snapshot
        /// and offset.
        /// </summary>
        readonly Daltetia.Host.Infrastructure.IDoubleFilterPolicy _gainFilter;
        readonly System.Func<THideEntity, int> _getHideLevel;
        readonly System.Collections.Generic.List<ValueHidePair>  _items;
        readonly object                                _padlock;
        readonly System.Func<TValueEntity, double> _getEntityValue;
        readonly System.Action  <TValueEntity, double> _setEntityValue;
        ExportLifetimeContext<Daltetia.Security.IIsConcealedProvider> _concealedProviderLifeTimeContext;
        /// <summary>
        /// Only Memorize sets this flag, and Completed and Clear reset it; while it is false
        /// ApplyAll does nothing.
        /// </summary>
        bool _valuesMemorized;

        public RelativeDoubleValueApplicator(string id
                                           , Daltetia.Host.Infrastructure.IDoubleFilterPolicy filter
                                           , System.Func<TValueEntity, double> getEntityValue
                                           , System.Action<TValueEntity, double> setEntityValue
                                           , System.Func<THideEntity, int> getHideLevel
                                           , ExportLifetimeContext<Daltetia.Security.IIsConcealedProvider> context)
        {
            Id                                 = id;
            _gainFilter                        = filter;
            _getHideLevel                      = getHideLevel;
            _concealedProviderLifeTimeContext  = context;
            _items                             = new System.Collections.Generic.List<ValueHidePair >();
            _getEntityValue                    = getEntityValue;
            _setEntityValue                    = setEntityValue;
            _padlock                           = new object();
        }

        sealed class ValueHidePair
        {
            public THideEntity    HideEntity { get; internal set; }
            public string         OemId      { get; internal set; }
            public TValueEntity   ValueEntity{ get; internal set; }
            internal double       RestoreValue{get;set;}
        }

        public string Id
        {
            get;
        }

        /// <summary>
        /// Each call measures from RestoreValue, so offsets do not build up: with a snapshot of -3,
        /// ApplyAll(1) followed by ApplyAll(2.5) leaves -0.5, assuming the filter passes both
        /// values through unchanged.
        /// </summary>
        public void ApplyAll(double value)
        {
            if(!_valuesMemorized)
            {
                return;
            }
            var gain = _gainFilter.Parse(value);
            lock (_padlock)
            {
                // Concealment is checked again on each call, from the hide entity's level and the
                // OemId, so a change in concealment takes effect on the next ApplyAll.
                foreach(var item in _items.Where(i => !_concealedProviderLifeTimeContext.Value.IsConcealed(_getHideLevel(i.HideEntity), i.OemId)))
                {
                    var parsedGain = _gainFilter.Parse(item.RestoreValue + gain);
                    _setEntityValue(item.ValueEntity, parsedGain);
                }
            }
        }

        public void Clear()
        {
            lock (_padlock)
            {
                _valuesMemorized = false;
                _items.Clear();
            }
        }

        /// <summary>
        /// The items and their snapshots stay in place, so Recall can still write the old values
        /// back after this.
        /// </summary>
        public void Completed()
        {
            lock (_padlock)
            {
                _valuesMemorized = false;
            }
        }

        public void Memorize()
        {
            lock (_padlock)
            {
                _items.ForEach(i => i.RestoreValue = _getEntityValue(i.ValueEntity));
                _valuesMemorized = true;
            }
        }

        public void Recall()
        {
            lock (_padlock)
            {
                // Unlike ApplyAll, this does not check concealment and writes to every item.
                _items.ForEach(i => _setEntityValue(i.ValueEntity, i.RestoreValue));
            }
        }

        public void Register(TValueEntity value, THideEntity hide, string oemId)
        {
            // The value and hide entities must share the same Device instance and must be two
            // distinct objects, otherwise InvalidOperationException is thrown; duplicate
            // registrations are not rejected.
            if (!ReferenceEquals(value.Device, hide.Device) || ReferenceEquals(value, hide))
            {
                throw new System.InvalidOperationException();
            }
            _items.Add(new ValueHidePair{ValueEntity = value, HideEntity = hide, OemId = oemId});
        }
    }
}
