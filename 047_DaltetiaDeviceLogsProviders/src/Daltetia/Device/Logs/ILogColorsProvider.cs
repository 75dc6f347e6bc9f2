using Daltetia.Data;

namespace Daltetia.Device.Logs
{
    /// <summary>
    /// Gives the colours of a log entity type.
    /// </summary>
    public interface ILogColorsProvider
    {
        ILogColors Fetch<T>();

        ILogColors Fetch(EntityBase entity);
    }
}
