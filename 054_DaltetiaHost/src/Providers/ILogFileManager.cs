using System.Threading.Tasks;

namespace Daltetia.Host.Providers
{
    /// <summary>
    /// Exports the application log into the logs folder and shows it in Explorer; true when the
    /// file was written.
    /// </summary>
    internal interface ILogFileManager
    {
        Task<bool> Open(bool replaceFile);
    }
}
