/*
 * A rejected dropped file: its full name and the Exception that gives the reason.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public interface IFileDropListRepudiatedFile {
        string FullName { get; }
        Exception Reason { get; }
    }
}
