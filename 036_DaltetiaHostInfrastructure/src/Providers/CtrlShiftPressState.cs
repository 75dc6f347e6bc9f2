/*
 * Subscribes to the aggregator's KeyPressedEvent when constructed and records the down state of
 * the left and right Ctrl and Shift keys; all other keys are ignored. After each tracked key
 * change it recomputes the flag for that modifier from both of its sides and raises that
 * modifier's event. It then recomputes and raises the combined flag. Handling continues until
 * Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Prism.Events;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// This class tracks the ctrl and shift key states independently, and provides events for notification of the aggregate key press.
    /// </summary>
    [Export(typeof(CtrlShiftPressState))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class CtrlShiftPressState : IDisposable
    {
        /// <summary>
        /// Down state for each tracked key. Its keys also act as the filter that decides which key
        /// events are handled.
        /// </summary>
        private Dictionary<Key, Boolean> _keyStates = new Dictionary<Key, Boolean>
        {
            {Key.LeftCtrl, false},
            {Key.RightCtrl, false},
            {Key.LeftShift, false},
            {Key.RightShift, false}
        };

        public Boolean CtrlPressed { get; private set; }
        public Boolean ShiftPressed { get; private set; }
        public Boolean CtrlOrShiftPressed { get; private set; }

        /// <summary>
        /// Each event fires on every tracked key change, even when the value stays the same. For
        /// example, pressing LeftCtrl while RightCtrl is down raises CtrlPressedEvent with true
        /// again.
        /// </summary>
        public event EventHandler<Boolean> CtrlPressedEvent;
        public event EventHandler<Boolean> ShiftPressedEvent;
        public event EventHandler<Boolean> CtrlOrShiftPressedEvent;

        private readonly Key[] _ctrlKeys = new[] {Key.LeftCtrl, Key.RightCtrl};
        private readonly Key[] _shiftKeys = new[] {Key.LeftShift, Key.RightShift};
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        internal CtrlShiftPressState(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<KeyPressedEvent>()
                           .Subscribe(KeyPressedEvent_Handler);
            _eventAggregator = eventAggregator;
        }

        private void KeyPressedEvent_Handler(KeyEventArgs args)
        {
            if (_keyStates.ContainsKey(args.Key))
            {
                _keyStates[args.Key] = args.IsDown;
                if (_ctrlKeys.Contains(args.Key))
                {
                    // True if either side is down, so releasing LeftCtrl while RightCtrl is held
                    // keeps CtrlPressed true.
                    CtrlPressed = _ctrlKeys.Select(p => _keyStates[p])
                                           .Any(p => p);
                    CtrlPressedEvent?.Invoke(this, CtrlPressed);
                }
                else if (_shiftKeys.Contains(args.Key))
                {
                    ShiftPressed = _shiftKeys.Select(p => _keyStates[p])
                                             .Any(p => p);
                    ShiftPressedEvent?.Invoke(this, ShiftPressed);
                }

                // Raised for every tracked key event, after the event for that single modifier.
                CtrlOrShiftPressed = CtrlPressed || ShiftPressed;
                CtrlOrShiftPressedEvent?.Invoke(this, CtrlOrShiftPressed);
            }
        }


        private Boolean _isDisposed = false;

        /// <summary>
        /// Only an explicit Dispose call reaches the unsubscribe. The flag makes repeat calls do
        /// nothing.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (_isDisposed)
                return;
            if (disposing)
                _eventAggregator.GetEvent<KeyPressedEvent>()
                                .Unsubscribe(KeyPressedEvent_Handler);

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
