/*
 * Routes struct events by their exact type to listeners on a bus, then forwards each fired event
 * to child buses. Each event type gets its own dispatcher holding a multicast delegate. Fire looks
 * that dispatcher up by typeof(T), invokes it, then calls Fire on each child in the order the
 * children were added. A static FireDebug hook sees every event on every bus before dispatch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.torvinex.eventbus
{
    public class EventBus : IEventBus
    {
        public string DebugName;

        /// <summary>
        /// A key typeof(T) only ever maps to a TypedDispatcher&lt;T&gt;, which is what makes the
        /// cast in Fire valid; entries are removed once they become empty.
        /// </summary>
        private readonly Dictionary<Type, ITypedDispatcher> listenersByEventType = 
            new Dictionary<Type, ITypedDispatcher>();
        
        private readonly List<IEventBus> childBuses = 
            new List<IEventBus>();

        /// <summary>
        /// Shared by all buses and invoked with the bus and the boxed event before any listener
        /// runs.
        /// </summary>
        public static Action<EventBus, object> FireDebug;

        public EventBus() {}
        
        public EventBus(string debugName)
        {
            DebugName = debugName;
        }

        public void AddListener<T>(Action<T> listener, GameObject gameObjectToAutoDestroyOn = null) where T : struct
        {
            ITypedDispatcher dispatcher;

            if (!listenersByEventType.TryGetValue(typeof(T), out dispatcher))
            {
                dispatcher = new TypedDispatcher<T>();
                listenersByEventType[typeof(T)] = dispatcher;
            }

            // Adding the same delegate twice makes it run twice for each event.
            dispatcher.AddListener(listener);

            // Use magic to automatically remove events when the game object gets destroyed
            if (gameObjectToAutoDestroyOn != null)
            {
                EventBusAutoDetach.Setup(gameObjectToAutoDestroyOn, this, listener);
            }
        }
        
        public void AddOneShotListener<T>(Action<T> listener) where T : struct
        {
            // Declared before assignment so the lambda can refer to itself when it removes itself.
            Action<T> autoRemovingListener = null;
            var running = false;
            autoRemovingListener = t =>
            {
                // A fire of the same type from inside the callback must not reach it again.
                if (running)
                    return;

                running = true;
                try
                {
                    listener(t);
                }
                finally
                {
                    running = false;
                }
                // Removal happens after the callback returns. Removing during a Fire does not cut
                // that Fire short, because the multicast delegate already being invoked is
                // unchanged, so the remaining listeners still run.
                RemoveListener(autoRemovingListener);
            };
            
            AddListener(autoRemovingListener);
        }

        public void RemoveListener<T>(Action<T> listener) where T : struct
        {
            RemoveListener(listener, typeof(T));
        }

        public void RemoveListener(Delegate listener, Type eventType)
        {
            ITypedDispatcher dispatcher;

            if (listenersByEventType.TryGetValue(eventType, out dispatcher))
            {
                dispatcher.RemoveListener(listener);
                // Dropping the entry matters: TypedDispatcher.Fire invokes the event without a
                // null check, and the event becomes null once its last listener is removed.
                if (dispatcher.IsEmpty())
                    listenersByEventType.Remove(eventType);
            }
        }
        
        public void Fire<T>(T event_) where T : struct
        {
            if (FireDebug != null)
                FireDebug(this, event_);

            ITypedDispatcher dispatcher;

            if (listenersByEventType.TryGetValue(typeof(T), out dispatcher))
            {
                ((TypedDispatcher<T>) dispatcher).Fire(event_);
            }

            // Children fire after the local listeners, and a child added twice receives the event
            // twice.
            for (var i = 0; i < childBuses.Count; i++)
                childBuses[i].Fire(event_);
        }

        public void AddChildBusListener(IEventBus child)
        {
            if (childBuses.Contains(child))
            {
                Debug.LogWarning("Bus already has child bus listener " + child);
            }

            // Added even when already present, so duplicates are kept.
            childBuses.Add(child);
        }

        public void RemoveChildBusListener(IEventBus child)
        {
            if (!childBuses.Contains(child))
            {
                Debug.LogWarning("Bus does not have child bus listener " + child);
            }

            // List.Remove takes out only the first matching entry.
            childBuses.Remove(child);
            
        }
        private class TypedDispatcher<T> : ITypedDispatcher where T : struct
        {
            internal event Action<T> listeners;

            public void RemoveListener(Delegate del)
            {
                // Delegate subtraction removes the last matching occurrence. Removing a delegate
                // that was never added leaves the list unchanged.
                listeners -= ((Action<T>) del);
            }

            public void AddListener(Delegate del)
            {
                listeners += ((Action<T>) del);
            }

            public bool IsEmpty()
            {
                return listeners == null || (listeners.GetInvocationList().Length == 0);
            }

            public void Fire(T event_)
            {
                listeners(event_);
            }
        }
        private interface ITypedDispatcher
        {
            void RemoveListener(Delegate del);
            void AddListener(Delegate del);
            bool IsEmpty();
        }
    }
}
