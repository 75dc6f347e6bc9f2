/*
 * One refused dropped file, with its full path and an exception.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public interface IFileDropListRepudiatedFile
    {
        string FullName { get; }
        Exception Reason { get; }
    }
}
