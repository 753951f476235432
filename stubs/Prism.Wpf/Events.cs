// Stand-in for Prism's event aggregator (Prism.Events): one event object per event class, whose
// Publish delivers the payload to every subscriber in the order they subscribed. Only the members
// the suite calls; written from their callers.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class SubscriptionToken
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> subscribers = new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            var token = new SubscriptionToken();
            lock (subscribers)
            {
                subscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            }
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (subscribers)
            {
                subscribers.RemoveAll(s => s.Key == token);
            }
        }

        public void Publish(TPayload payload)
        {
            KeyValuePair<SubscriptionToken, Action<TPayload>>[] now;
            lock (subscribers)
            {
                now = subscribers.ToArray();
            }
            foreach (var s in now)
            {
                s.Value(payload);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        private readonly PubSubEvent<object> inner = new PubSubEvent<object>();

        public SubscriptionToken Subscribe(Action action) => inner.Subscribe(o => action());

        public void Unsubscribe(SubscriptionToken token) => inner.Unsubscribe(token);

        public void Publish() => inner.Publish(null);
    }
}
