/*
 * Groups pairs of a value entity and a hide entity from several devices and derives one combined
 * display state: whether all pairs are concealed, whether the editable values agree, and which
 * single value stands for them. Pairs are added through Register. Start subscribes to every
 * entity's PropertyChanged and to session changes, then evaluates. Stop, Clear and Dispose detach
 * those handlers again. A small state machine keeps handlers, ApplyAll and teardown from
 * overlapping. Concealment is decided per pair by the injected provider from the pair's hide level
 * and OEM brand id.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.TuneDriveModule.Module.Providers;
using Daltetia.TuneDriveModule.Module.Resources;
using Daltetia.TuneDriveModule.Module.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [DebuggerDisplay("Id:{Id,nq}  Observed Items count: {_items.Count, nq} {typeof(MultipleEntityValueHidePairObserverViewModel<TValueEntity, THideEntity>)}")]
    public sealed class MultipleEntityValueHidePairObserverViewModel<TValueEntity, THideEntity> : BindableBase, IDisposable
        where TValueEntity : EntityBase
        where THideEntity : EntityBase
    {
        /// <summary>
        /// Returns true when two value entities count as equal. Eval compares every editable value
        /// against the first one with it.
        /// </summary>
        private Func<TValueEntity, TValueEntity, bool> _valueComparer;
        private readonly List<ValueHidePair> _items;

        private ExportLifetimeContext<IIsConcealedProvider> _concealedProviderExport;//must dispose export to release shared
        private readonly IIsConcealedProvider _concealedProvider;
        /// <summary>
        /// Maps a hide entity to the level that is passed to the concealed provider together with
        /// the pair's brand id.
        /// </summary>
        private Func<THideEntity, int> _getHideLevel;
        private bool _isHidden;
        private bool _areHidesAmbiguous;
        private bool _areValuesAmbiguous;
        private string _ambiguousError;

        public MultipleEntityValueHidePairObserverViewModel(string id, Func<TValueEntity, TValueEntity, bool> valueComparer, Func<THideEntity, int> getHideLevel, ExportLifetimeContext<IIsConcealedProvider> isConcealedProviderContext)
        {
            if (typeof(THideEntity) == typeof(TValueEntity)) throw new InvalidOperationException();
            Id = id;
            _getHideLevel = getHideLevel;
            _concealedProviderExport = isConcealedProviderContext;
            // The provider is taken out of the export once here. The export itself is kept so
            // Dispose can release it.
            _concealedProvider = isConcealedProviderContext.Value;

            _items = new List<ValueHidePair>();
            _valueComparer = valueComparer;
            _isHidden = false;
            _ambiguousError = uxStrings.AmbiguousValuesWarning;

            // Throws on any registration. Start and Clear swap it in while they walk or clear
            // _items, so Register cannot change the list during that time.
            _closedRegistrator = (TValueEntity v, THideEntity h) => throw new InvalidOperationException();
            _registrar = (TValueEntity value, THideEntity hide) =>
            {
                // A pair is rejected only when both entities have a device and the two devices
                // differ.
                if (value.Device != null && hide.Device != null && value.Device != hide.Device)
                {
                    throw new InvalidOperationException("entities must belong to same device");
                }
                // The brand id is stored with the pair, and every later concealment check reads
                // this stored string.
                _items.Add(new ValueHidePair
                {
                    ValueItem = value,
                    HideItem = hide,
                    DeviceOemBrandId = ((IDevice)value.Device).DeviceInfo.OemBrandId
                });
            };
            _currentRegistrar = _registrar;

            // Instances begin Closed, and only Start moves them to Active.
            _fsm = new FastFiniteStateMachine(FSM.Closed);
        }

        static MultipleEntityValueHidePairObserverViewModel()
        {
            if (typeof(THideEntity) == typeof(TValueEntity))
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Eval runs only if the machine can move from Active to StateChanging. If another step
        /// holds it, the session change is dropped, not queued.
        /// </summary>
        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            if (_fsm.TryTransition(FSM.Active, FSM.StateChanging))
            {
                Eval();
                _fsm.Transition(FSM.StateChanging, FSM.Active);
            }
        }

        public string Id { get; }

        public IEnumerable<IEntityValueHidePair<TValueEntity, THideEntity>> Items { get => _items; }

        public bool IsHidden
        {
            get => _isHidden;
            private set => SetProperty(ref _isHidden, value, nameof(IsHidden));
        }

        /// <summary>
        /// Priority order: fully hidden first, then values and hides both ambiguous, then each
        /// alone, else empty. There is no setter, so Eval raises this property's change
        /// notification after every pass.
        /// </summary>
        public string AmbiguityInfo
        {
            get
            {
                if (_isHidden)
                {
                    return uxStrings.SelectionContainsHiddenValuesTooltipLine;
                }
                else if (_areValuesAmbiguous && _areHidesAmbiguous)
                {
                    return _ambiguousError + Environment.NewLine + uxStrings.SelectionContainsSomeHiddenValuesTooltipLine;
                }
                else if (_areValuesAmbiguous)
                {
                    return _ambiguousError;
                }
                else if (_areHidesAmbiguous)
                {
                    return uxStrings.SelectionContainsSomeHiddenValuesTooltipLine;
                }
                else return string.Empty;
            }
        }

        public bool AreHidesAmbiguous { get => _areHidesAmbiguous; private set => SetProperty(ref _areHidesAmbiguous, value, nameof(AreHidesAmbiguous)); }
        public bool AreValuesAmbiguous { get => _areValuesAmbiguous; private set => SetProperty(ref _areValuesAmbiguous, value, nameof(AreValuesAmbiguous)); }

        /// <summary>
        /// Ignored unless the machine can move from Active to ActiveApplying, so calls before Start
        /// or during another step do nothing. While in ActiveApplying, value change handlers cannot
        /// run Eval, so one Eval after the loop covers all mutations.
        /// </summary>
        public void ApplyAll(Action<TValueEntity> mutator)
        {
            if (!_fsm.TryTransition(FSM.Active, FSM.ActiveApplying)) return;
            var changed = false;
            // Concealment is checked for each pair at call time. Concealed pairs are left
            // untouched.
            foreach (var i in _items.Where((i) => !_concealedProvider.IsConcealed(_getHideLevel(i.HideItem), i.DeviceOemBrandId)))
            {
                changed = true;
                mutator(i.ValueItem);
            }
            if (changed)
            {
                Eval();//eval after apply to all
            }
            _fsm.Transition(FSM.ActiveApplying, FSM.Active);
        }

        //not threadsafe, do not regisgter while observing e.g. after start
        private Action<TValueEntity, THideEntity> _currentRegistrar;
        private TValueEntity _unambiguousValue;
        private readonly Action<TValueEntity, THideEntity> _registrar;
        private readonly Action<TValueEntity, THideEntity> _closedRegistrator;
        private readonly FastFiniteStateMachine _fsm;

        public void Register(TValueEntity value, THideEntity hide)
        {
            _currentRegistrar(value, hide);
        }
        public TValueEntity UnambiguousValue => _unambiguousValue;

        /// <summary>
        /// Set only by Eval, so both stay null until the first evaluation.
        /// </summary>
        internal IEnumerable<IEntityValueHidePair<TValueEntity, THideEntity>> ConcealedItems { get; private set; }
        internal IEnumerable<IEntityValueHidePair<TValueEntity, THideEntity>> EditableItems { get; private set; }

        #region private
        /// <summary>
        /// Splits the pairs into concealed and editable, then sets the flags by the editable count.
        /// Example: three pairs, one concealed, two editable with values the comparer calls equal.
        /// UnambiguousValue becomes the first editable value, AreHidesAmbiguous is true,
        /// AreValuesAmbiguous is false and IsHidden is false.
        /// </summary>
        private void Eval()
        {
            var oemIdString = CurrentUserSecuityPrincipal.OemInfo.Id;
            var concealedItems = _items.Where((i) => _concealedProvider.IsConcealed(_getHideLevel(i.HideItem), i.DeviceOemBrandId)).ToList();
            // ValueHidePair has no equality override, so Except removes the concealed pairs by
            // reference.
            var editableItems = _items.Except(concealedItems).ToList();
            ConcealedItems = concealedItems;
            EditableItems = editableItems;
            var notifyDs = _unambiguousValue;
            switch (editableItems.Count)
            {
                // Everything is concealed, so no value is shown and the whole selection counts as
                // hidden.
                case 0:
                    AreValuesAmbiguous = false;
                    AreHidesAmbiguous = false;
                    _unambiguousValue = default(TValueEntity);
                    IsHidden = true;
                    RaisePropertyChanged(nameof(AmbiguityInfo));
                    break;
                // A single editable pair stands alone. Hides are ambiguous only if some other pair
                // is concealed.
                case 1:
                    _unambiguousValue = editableItems.First().ValueItem;
                    AreValuesAmbiguous = false;
                    AreHidesAmbiguous = concealedItems.Any();
                    IsHidden = false;
                    RaisePropertyChanged(nameof(AmbiguityInfo));
                    break;
                default:

                    var first = editableItems.First();
                    // One mismatch against the first editable value makes the values ambiguous and
                    // clears UnambiguousValue.
                    var valuesAmbguous = editableItems.Skip(1).Any((i) => !_valueComparer(first.ValueItem, i.ValueItem));
                    AreHidesAmbiguous = concealedItems.Any();
                    if (valuesAmbguous)
                    {
                        _unambiguousValue = default(TValueEntity);
                    }
                    else
                    {
                        _unambiguousValue = editableItems.First().ValueItem;
                    }
                    AreValuesAmbiguous = valuesAmbguous;
                    IsHidden = false;
                    RaisePropertyChanged(nameof(AmbiguityInfo));
                    break;
            }
        }

        /// <summary>
        /// Runs only from Closed, so a second call while started returns silently. With fewer than
        /// two pairs the machine goes back to Closed before throwing, so Start can be retried after
        /// more Register calls.
        /// </summary>
        public void Start()
        {
            if (!_fsm.TryTransition(FSM.Closed, FSM.Starting)) return;
            if (_items.Count < 2)
            {
                _fsm.Transition(FSM.Starting, FSM.Closed);
                throw new InvalidOperationException();
            }

            // Registration is blocked while handlers are attached to the current items.
            _currentRegistrar = _closedRegistrator; //cant register after starting
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
            _items.ForEach((i) =>
            {
                i.ValueItem.PropertyChanged += Value_PropertyChanged;
                i.HideItem.PropertyChanged += Hide_PropertyChanged;

            });
            _currentRegistrar = _registrar;
            _fsm.Transition(FSM.Starting, FSM.Active);
            // Eval runs after the move to Active so that handlers firing from now on can also
            // evaluate.
            Eval();
        }

        /// <summary>
        /// Unlike value changes, hide changes run Eval without taking the state machine.
        /// </summary>
        private void Hide_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Eval();
        }

        /// <summary>
        /// Returns at once if already closing or closed. Otherwise it spins until it can take the
        /// machine from Active to Closing, which waits out a running handler, ApplyAll or Start.
        /// The pairs are kept, so Start can attach to them again.
        /// </summary>
        public void Stop()
        {
            if (_fsm.CurrentState == FSM.Closing || _fsm.CurrentState == FSM.Closed) return;
            SpinWait sw = new SpinWait();
            while (!_fsm.TryTransition(FSM.Active, FSM.Closing)) sw.SpinOnce();
            CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
            _items.ForEach((i) =>
            {
                i.ValueItem.PropertyChanged -= Value_PropertyChanged;
                i.HideItem.PropertyChanged -= Hide_PropertyChanged;
            });
            _fsm.Transition(FSM.Closing, FSM.Closed);
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A state number used only while a value change is being evaluated. Another value
            // change arriving meanwhile finds the machine not Active and is skipped.
            const int valueChanging = 7;
            if (!_fsm.TryTransition(FSM.Active, valueChanging)) return;
            Eval();
            _fsm.Transition(valueChanging, FSM.Active);
        }

        /// <summary>
        /// Ends in Closed, so the emptied instance can be filled again and restarted.
        /// </summary>
        public void Clear()
        {
            Clear(FSM.Closed);
        }
        private void Clear(int finalState)
        {
            // Already closing or disposed: nothing to detach, and items stay as they are.
            if (_fsm.CurrentState == FSM.Closing || _fsm.CurrentState == FSM.Disposed) return;

            SpinWait sw = new SpinWait();
            while (!_fsm.TryTransition(FSM.Active, FSM.Closing) && !_fsm.TryTransition(FSM.Closed, FSM.Closing)) sw.SpinOnce();

            _currentRegistrar = _closedRegistrator; //cant register after starting
            IsHidden = true;
            AreHidesAmbiguous = false;
            AreValuesAmbiguous = false;
            CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
            _items.ForEach((i) =>
            {
                i.ValueItem.PropertyChanged -= Value_PropertyChanged;
                i.HideItem.PropertyChanged -= Hide_PropertyChanged;
            });
            // The list is emptied after the handlers are detached, so no entity keeps a reference
            // to this instance.
            _items.Clear();
            _fsm.Transition(FSM.Closing, finalState);
            _currentRegistrar = _registrar;
        }

        private bool _isDisposed = false;
        /// <summary>
        /// _isDisposed makes repeated calls do nothing. Clear with Disposed as its final state
        /// detaches all handlers before the export is released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Clear(FSM.Disposed);
                    _concealedProviderExport.Dispose();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(disposing As Boolean)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
#endregion
        /// <summary>
        /// Filled once at registration. The internal setters keep outside code from changing a pair
        /// through the interface.
        /// </summary>
        private class ValueHidePair : IEntityValueHidePair<TValueEntity, THideEntity>
        {
            public THideEntity HideItem { get; internal set; }

            public TValueEntity ValueItem { get; internal set; }
            public string DeviceOemBrandId { get; internal set; }
        }
    }
}
