/*
 * Contract that turns drag-and-drop info into a file authorization result.
 */
using GongSolutions.Wpf.DragDrop;

namespace Daltetia.Host.Infrastructure.Providers
{
    public interface IFileDropListAuthorizationFilterProvider
    {
        IFileDropListAuthorizationResult Parse(IDropInfo payload);
    }
}
