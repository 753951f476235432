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

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// In this stub, Subscribe returns nothing and keeps a strong reference to the action,
        /// unlike Prism, whose Subscribe returns a SubscriptionToken and by default holds
        /// subscribers weakly.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
            {
                subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] now;
            lock (subscribers)
            {
                now = subscribers.ToArray();
            }
            foreach (var s in now)
            {
                s(payload);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        private readonly PubSubEvent<object> inner = new PubSubEvent<object>();

        public void Subscribe(Action action) => inner.Subscribe(o => action());

        public void Publish() => inner.Publish(null);
    }
}
