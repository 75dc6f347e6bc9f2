// Stand-in for Prism 6 (not served by NuGet here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    /// <summary>Where a subscriber is called.</summary>
    public enum ThreadOption
    {
        /// <summary>On the publishing thread, before Publish returns.</summary>
        PublisherThread,
        /// <summary>Posted to the event's SynchronizationContext; on the publishing thread when there is none.</summary>
        UIThread,
        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Holds one event instance per event type. The SynchronizationContext current when the
    /// aggregator is created is the one UIThread subscribers are posted to.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _uiContext };
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>Identifies one subscription; Unsubscribe(token) removes it.</summary>
    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        readonly Guid _id = Guid.NewGuid();
        Action<SubscriptionToken> _unsubscribe;

        internal SubscriptionToken(Action<SubscriptionToken> unsubscribe) { _unsubscribe = unsubscribe; }

        public bool Equals(SubscriptionToken other) => other != null && other._id == _id;

        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

        public override int GetHashCode() => _id.GetHashCode();

        /// <summary>Removes the subscription.</summary>
        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    /// <summary>
    /// Subscriber list and delivery shared by the events. Subscribers are held by strong
    /// reference whatever keepSubscriberReferenceAlive says, so they stay until unsubscribed.
    /// </summary>
    public abstract class EventBase
    {
        readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>Where UIThread subscribers are posted; set by the EventAggregator.</summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        internal sealed class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public ThreadOption Option;
            public Func<object, bool> Filter;
            public Action<object> Invoke;
        }

        internal SubscriptionToken Add(Delegate action, ThreadOption option, Func<object, bool> filter, Action<object> invoke)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var token = new SubscriptionToken(Unsubscribe);
            lock (_subscriptions)
                _subscriptions.Add(new Subscription { Token = token, Action = action, Option = option, Filter = filter, Invoke = invoke });
            return token;
        }

        /// <summary>Calls each subscriber whose filter accepts the payload, on the thread its option names.</summary>
        internal void Deliver(object payload)
        {
            Subscription[] current;
            lock (_subscriptions) current = _subscriptions.ToArray();
            foreach (var s in current)
            {
                if (s.Filter != null && !s.Filter(payload)) continue;
                var invoke = s.Invoke;
                switch (s.Option)
                {
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => invoke(payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => invoke(payload));
                        break;
                    default:
                        invoke(payload);
                        break;
                }
            }
        }

        internal void RemoveAction(Delegate action)
        {
            lock (_subscriptions)
            {
                var found = _subscriptions.FirstOrDefault(s => s.Action.Equals(action));
                if (found != null) _subscriptions.Remove(found);
            }
        }

        internal bool ContainsAction(Delegate action)
        {
            lock (_subscriptions) return _subscriptions.Any(s => s.Action.Equals(action));
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token.Equals(token));
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions) return _subscriptions.Any(s => s.Token.Equals(token));
        }
    }

    /// <summary>An event without payload.</summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action action, ThreadOption option) => Subscribe(action, option, false);

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive)
            => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption option, bool keepSubscriberReferenceAlive)
            => Add(action, option, null, _ => action());

        public virtual void Publish() => Deliver(null);

        public virtual void Unsubscribe(Action action) => RemoveAction(action);

        public virtual bool Contains(Action action) => ContainsAction(action);
    }

    /// <summary>An event with a payload of type TPayload.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption option) => Subscribe(action, option, false);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
            => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption option, bool keepSubscriberReferenceAlive)
            => Subscribe(action, option, keepSubscriberReferenceAlive, null);

        /// <summary>Subscribes; when filter is given, only payloads it accepts reach the action.</summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption option, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
            => Add(action, option, filter == null ? (Func<object, bool>)null : p => filter((TPayload)p), p => action((TPayload)p));

        public virtual void Publish(TPayload payload) => Deliver(payload);

        public virtual void Unsubscribe(Action<TPayload> subscriber) => RemoveAction(subscriber);

        public virtual bool Contains(Action<TPayload> subscriber) => ContainsAction(subscriber);
    }
}
