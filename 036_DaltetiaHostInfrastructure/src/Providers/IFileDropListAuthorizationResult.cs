/*
 * Result of authorizing a file drop: the approved files as FileInfo, the repudiated files with
 * their reasons, and a summary State.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Daltetia.Host.Infrastructure.Providers
{
    public interface IFileDropListAuthorizationResult {
        IReadOnlyList<FileInfo> ApprovedIFiles { get; }
        IReadOnlyList<IFileDropListRepudiatedFile> RepudiatedFiles { get; }
        FileDropListAuthorizationSummary State { get; }
    }
}
