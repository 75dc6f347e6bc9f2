/*
 * Receives heartbeat notifications from a connected device while subscribed.
 */
namespace Almevio.NET
{
    public interface IHeartbeatCallback
    {
        void OnHearbeat();
    }
}
