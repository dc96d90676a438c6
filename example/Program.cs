/*
 * Wires a child bus under a parent bus, then fires every event on the parent so that the console
 * shows forwarding, one-shot removal, explicit removal and removal by destroying a GameObject. The
 * child holds two Damage listeners, one tied to the player GameObject, and the parent holds a
 * one-shot Heal listener.
 */
using System;
using UnityEngine;

namespace com.torvinex.eventbus.example
{
    public struct Damage
    {
        public int Amount;
        public override string ToString() { return "Damage " + Amount; }
    }

    public struct Heal
    {
        public int Amount;
        public override string ToString() { return "Heal " + Amount; }
    }

    /// <summary>
    /// Does the host's part: a game script's buses, listeners and GameObject.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // FireDebug is set before any Fire, so each bus, parent then child, logs every event
            // before its listeners run.
            EventBus.FireDebug = (bus, event_) => Console.WriteLine("[" + bus.DebugName + "] fire " + event_);

            var parent = new EventBus("parent");
            var child = new EventBus("child");
            parent.AddChildBusListener(child);

            var player = new GameObject();
            Action<Damage> onDamage = d => Console.WriteLine("  player got " + d);
            Action<Damage> onChildDamage = d => Console.WriteLine("  child listener got " + d);
            child.AddListener(onDamage, player);
            child.AddListener(onChildDamage);
            // The one-shot should answer only the Heal of 3; the Heal of 4 then reaches no
            // listener.
            parent.AddOneShotListener<Heal>(h => Console.WriteLine("  one-shot got " + h));

            parent.Fire(new Damage { Amount = 5 });
            parent.Fire(new Heal { Amount = 3 });
            parent.Fire(new Heal { Amount = 4 });

            Console.WriteLine("remove child listener");
            child.RemoveListener(onChildDamage);
            parent.Fire(new Damage { Amount = 6 });

            Console.WriteLine("destroy player");
            // Destroy calls OnDestroy on the player's components, which detaches onDamage, so the
            // Damage of 7 reaches no listener.
            UnityEngine.Object.Destroy(player);
            parent.Fire(new Damage { Amount = 7 });
        }
    }
}
