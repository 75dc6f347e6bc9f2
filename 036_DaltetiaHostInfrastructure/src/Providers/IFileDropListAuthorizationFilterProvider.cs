/*
 * Contract that parses a GongSolutions drop info into a file-drop authorization result.
 */
using System.Security.Authentication.ExtendedProtection;
using GongSolutions.Wpf.DragDrop;

namespace Daltetia.Host.Infrastructure.Providers;

public interface IFileDropListAuthorizationFilterProvider {
    IFileDropListAuthorizationResult Parse(IDropInfo payload);
}
