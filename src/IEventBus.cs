/*
 * Declares the one operation a bus needs to receive forwarded events.
 */
namespace com.torvinex.eventbus
{
    public interface IEventBus
    {
        void Fire<T>(T event_) where T : struct;
    }
}
