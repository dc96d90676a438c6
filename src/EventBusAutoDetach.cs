/*
 * Ties event bus listeners to a GameObject's lifetime. Setup finds or adds a single component on
 * the object and records the bus, listener and event type. When Unity destroys the component,
 * OnDestroy removes every recorded listener from its bus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.torvinex.eventbus
{
    public class EventBusAutoDetach : MonoBehaviour
    {
        public static void Setup<EventType>(GameObject gameObject, EventBus eventBus, Action<EventType> eventListener) where EventType : struct
        {
            var autoDetach = gameObject.GetComponent<EventBusAutoDetach>();
            if (autoDetach == null)
            {
                autoDetach = gameObject.AddComponent<EventBusAutoDetach>();
            }

            autoDetach.subscribers.Add(new SubscriberInfo()
            {
                bus = eventBus,
                listener = eventListener,
                eventType = typeof(EventType)
            });
        }

        private List<SubscriberInfo> subscribers = new List<SubscriberInfo>();

        private void OnDestroy()
        {
            for (var i = 0; i < subscribers.Count; i++)
            {
                var sub = subscribers[i];
                // The non-generic RemoveListener is used because the stored listeners have
                // different event types.
                sub.bus.RemoveListener(sub.listener, sub.eventType);
            }
            
            subscribers.Clear();
        }


        struct SubscriberInfo
        {
            public EventBus bus;
            public Delegate listener;
            public Type eventType;
        }
    }
}
