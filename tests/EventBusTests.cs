/*
 * Checks the event bus through its public calls: delivery by exact event type, one-shot listeners,
 * removal and re-adding, forwarding to child buses, warnings on duplicate or missing child buses,
 * the static FireDebug trace, and detaching GameObject-tied listeners on Destroy. Each test builds
 * fresh buses and records deliveries in a list or counter, then compares that record with the
 * expected order. Tests that swap Console.Error or set FireDebug restore them in finally blocks,
 * so a failing assertion leaves no shared state set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace com.torvinex.eventbus.tests
{
    /// <summary>
    /// One class, so that tests touching the static FireDebug and Console.Error never run at once.
    /// </summary>
    public class EventBusTests
    {
        /// <summary>
        /// Two distinct event types, so that the tests can check that a listener of one type never
        /// sees the other.
        /// </summary>
        struct Ping { public int Value; }
        struct Pong {}

        [Fact]
        public void FireDeliversToEveryListenerOfExactlyThatType()
        {
            var bus = new EventBus();
            var got = new List<string>();
            bus.AddListener<Ping>(p => got.Add("a" + p.Value));
            bus.AddListener<Ping>(p => got.Add("b" + p.Value));
            bus.AddListener<Pong>(p => got.Add("pong"));

            bus.Fire(new Ping { Value = 1 });

            // Only the Ping listeners ran, in the order they were added.
            Assert.Equal(new[] { "a1", "b1" }, got);
        }

        [Fact]
        public void OneShotGetsOnlyTheNextEventUnlessItThrows()
        {
            var bus = new EventBus();
            var got = new List<int>();
            bus.AddOneShotListener<Ping>(p => got.Add(p.Value));
            bus.Fire(new Ping { Value = 1 });
            bus.Fire(new Ping { Value = 2 });
            Assert.Equal(new[] { 1 }, got);

            // The expected record of 1 and 3 shows that the Ping of 4, fired from inside this
            // one-shot, reaches neither this listener nor any other.
            bus.AddOneShotListener<Ping>(p =>
            {
                got.Add(p.Value);
                if (p.Value == 3)
                    bus.Fire(new Ping { Value = 4 });
            });
            bus.Fire(new Ping { Value = 3 });
            Assert.Equal(new[] { 1, 3 }, got);

            var calls = 0;
            // A one-shot that throws stays registered: both Fire calls rethrow, and calls reaches
            // 2.
            bus.AddOneShotListener<Pong>(p => { calls++; throw new InvalidOperationException(); });
            Assert.Throws<InvalidOperationException>(() => bus.Fire(new Pong()));
            Assert.Throws<InvalidOperationException>(() => bus.Fire(new Pong()));
            Assert.Equal(2, calls);
        }

        [Fact]
        public void RemovedListenersStopAndCanBeAddedAgain()
        {
            var bus = new EventBus();
            var got = new List<string>();
            Action<Ping> ping = p => got.Add("ping");
            Action<Pong> pong = p => got.Add("pong");
            Action<Ping> other = p => got.Add("other");
            bus.AddListener(ping);
            bus.AddListener(pong);
            bus.AddListener(other);

            bus.RemoveListener(ping);
            // This overload names the event type explicitly; both removal forms leave only other
            // subscribed.
            bus.RemoveListener(pong, typeof(Pong));
            bus.Fire(new Ping());
            bus.Fire(new Pong());
            Assert.Equal(new[] { "other" }, got);

            bus.RemoveListener(other);
            bus.Fire(new Ping());
            // The same delegate can be added again after removal, and it runs once more.
            bus.AddListener(ping);
            bus.Fire(new Ping());
            Assert.Equal(new[] { "other", "ping" }, got);
        }

        [Fact]
        public void ChildBusGetsEveryParentEventUntilRemoved()
        {
            var parent = new EventBus();
            var child = new EventBus();
            var got = new List<int>();
            child.AddListener<Ping>(p => got.Add(p.Value));
            parent.AddChildBusListener(child);

            parent.Fire(new Ping { Value = 1 });
            parent.AddListener<Ping>(p => got.Add(-p.Value));
            parent.Fire(new Ping { Value = 2 });
            parent.RemoveChildBusListener(child);
            parent.Fire(new Ping { Value = 3 });

            // Ping 1 reaches only the child. Once the parent has its own listener, Ping 2 gives -2
            // and then 2, so the parent's listeners run before the child bus. After removal, Ping
            // 3 gives only -3.
            Assert.Equal(new[] { 1, -2, 2, -3 }, got);
        }

        [Fact]
        public void DuplicateOrMissingChildBusWarns()
        {
            var parent = new EventBus();
            var child = new EventBus();
            var stranger = new EventBus();
            var got = 0;
            child.AddListener<Ping>(p => got++);
            var error = Console.Error;
            var warnings = new StringWriter();
            // Console.Error is swapped so that the bus's warning text can be searched.
            Console.SetError(warnings);
            try
            {
                parent.AddChildBusListener(child);
                parent.AddChildBusListener(child);
                Assert.Contains("already has child bus listener", warnings.ToString());
                parent.Fire(new Ping());
                // Adding the same child twice warns but still registers it twice, so one Fire
                // gives two deliveries.
                Assert.Equal(2, got);

                parent.RemoveChildBusListener(stranger);
                Assert.Contains("does not have child bus listener", warnings.ToString());
                parent.Fire(new Ping());
                // Removing a bus that was never added only warns; both child registrations stay,
                // so got rises by two, to 4.
                Assert.Equal(4, got);
            }
            finally
            {
                Console.SetError(error);
            }
        }

        [Fact]
        public void FireDebugTracesEachBusBeforeDelivery()
        {
            var parent = new EventBus("parent");
            var child = new EventBus("child");
            parent.AddChildBusListener(child);
            var trace = new List<string>();
            child.AddListener<Ping>(p => trace.Add("delivered"));
            // FireDebug is static and shared by every bus, so the finally block resets it and
            // other tests stay untraced.
            EventBus.FireDebug = (bus, e) => trace.Add(bus.DebugName + ((Ping) e).Value);
            try
            {
                parent.Fire(new Ping { Value = 7 });
            }
            finally
            {
                EventBus.FireDebug = null;
            }

            // The parent traces first, then the child, and the child traces before its listener
            // runs.
            Assert.Equal(new[] { "parent7", "child7", "delivered" }, trace);
        }

        [Fact]
        public void DestroyingTheGameObjectDetachesOnlyItsListeners()
        {
            var first = new EventBus();
            var second = new EventBus();
            var gameObject = new GameObject();
            var got = new List<string>();
            first.AddListener<Ping>(p => got.Add("tied ping"), gameObject);
            first.AddListener<Pong>(p => got.Add("tied pong"), gameObject);
            second.AddListener<Ping>(p => got.Add("tied second"), gameObject);
            first.AddListener<Ping>(p => got.Add("free"));
            // Tying a listener to a GameObject puts an EventBusAutoDetach component on it, and
            // Destroy calls that component's OnDestroy.
            Assert.NotNull(gameObject.GetComponent<EventBusAutoDetach>());

            UnityEngine.Object.Destroy(gameObject);
            first.Fire(new Ping());
            first.Fire(new Pong());
            second.Fire(new Ping());

            // Only the listener added without a GameObject survives Destroy, on both event types
            // and both buses.
            Assert.Equal(new[] { "free" }, got);
        }
    }
}
