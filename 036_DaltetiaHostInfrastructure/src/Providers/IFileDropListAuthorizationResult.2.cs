/*
 * Result of checking dropped files: the approved files, the repudiated files each with its
 * exception, and a summary state naming which case occurred.
 */
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.Providers
{
    public enum FileDropListAuthorizationSummary
    {
        DataObjectExpected, NoFilesDropped, AllApproved, ApprovedAndRepudiated, AllRepudiated
    }

    public interface IFileDropListAuthorizationResult
    {
        IReadOnlyList<System.IO.FileInfo> ApprovedIFiles { get; }
        IReadOnlyList<IFileDropListRepudiatedFile> RepudiatedFiles { get; }
        FileDropListAuthorizationSummary State { get; }
    }
}
