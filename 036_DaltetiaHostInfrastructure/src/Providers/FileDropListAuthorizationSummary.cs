/*
 * Enum of five outcomes for authorizing a dropped file list.
 */
namespace Daltetia.Host.Infrastructure.Providers;

public enum FileDropListAuthorizationSummary {
    DataObjectExpected,
    NoFilesDropped,
    AllApproved,
    ApprovedAndRepudiated,
    AllRepudiated
}
