/*
 * Turns a Folder into a result that carries that folder and its counts.
 */
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    public interface IFolderCountsProvider
    {
        IFolderCountsResult Parse(Folder folder);
    }
}
