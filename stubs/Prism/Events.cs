// Stand-in for Prism (not served by the package registry here): the event aggregator this program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase e))
                    _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    public class SubscriptionToken
    {
        internal Delegate Action { get; set; }
    }

    public abstract class EventBase
    {
        private readonly List<SubscriptionToken> _subscriptions = new List<SubscriptionToken>();

        /// <summary>
        /// Each token holds the delegate by a strong reference here, unlike Prism, whose plain
        /// Subscribe keeps only a weak reference to the subscriber.
        /// </summary>
        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            var token = new SubscriptionToken { Action = action };
            lock (_subscriptions) _subscriptions.Add(token);
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.Remove(token);
        }

        protected void InternalPublish(params object[] arguments)
        {
            List<SubscriptionToken> subscribers;
            lock (_subscriptions) subscribers = _subscriptions.ToList();
            // DynamicInvoke wraps a subscriber's exception in TargetInvocationException, which
            // Prism's direct call does not.
            foreach (SubscriptionToken token in subscribers) token.Action.DynamicInvoke(arguments);
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);
        public void Publish() => InternalPublish();
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);
        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
