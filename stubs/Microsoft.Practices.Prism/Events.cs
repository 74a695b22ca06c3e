// Stands in for Prism 4's Microsoft.Practices.Prism.Events: an event aggregator whose events deliver each
// published payload to their subscribers. Written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.Events
{
    public abstract class EventBase { }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Tuple<Action<TPayload>, Predicate<TPayload>>> subscribers = new List<Tuple<Action<TPayload>, Predicate<TPayload>>>();

        public void Subscribe(Action<TPayload> action) { Subscribe(action, p => true); }

        /// <summary>
        /// Prism returns a SubscriptionToken and by default holds the action through a weak
        /// reference; this stub returns nothing, keeps a strong reference and always runs
        /// subscribers on the publishing thread.
        /// </summary>
        public void Subscribe(Action<TPayload> action, Predicate<TPayload> filter)
        {
            lock (subscribers) subscribers.Add(Tuple.Create(action, filter ?? (p => true)));
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (subscribers) subscribers.RemoveAll(s => s.Item1 == action);
        }

        public bool Contains(Action<TPayload> action)
        {
            lock (subscribers) return subscribers.Any(s => s.Item1 == action);
        }

        public void Publish(TPayload payload)
        {
            List<Tuple<Action<TPayload>, Predicate<TPayload>>> copy;
            lock (subscribers) copy = subscribers.ToList();
            foreach (var s in copy)
                if (s.Item2(payload)) s.Item1(payload);
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Keeps one instance of each event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase e;
                if (!events.TryGetValue(typeof(TEventType), out e))
                    events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }
}
