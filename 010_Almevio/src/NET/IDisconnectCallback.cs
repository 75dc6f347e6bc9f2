/*
 * Notified when a device connection has been lost or closed.
 */
namespace Almevio.NET
{
    public interface IDisconnectCallback
    {
        void Disconnected();
    }
}
