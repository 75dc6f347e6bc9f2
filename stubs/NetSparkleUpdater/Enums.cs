// Stand-in for NetSparkleUpdater 2.x (not served by NuGet here): the enums its callers use.
namespace NetSparkleUpdater.Enums
{
    /// <summary>How strictly signatures are required.</summary>
    public enum SecurityMode
    {
        Strict,
        UseIfPossible,
        Unsafe
    }

    /// <summary>The user's answer to an offered update; None when the dialog was closed.</summary>
    public enum UpdateAvailableResult
    {
        None,
        InstallUpdate,
        SkipUpdate,
        RemindMeLater
    }

    /// <summary>Result of an update check.</summary>
    public enum UpdateStatus
    {
        UpdateAvailable,
        UpdateNotAvailable,
        UserSkipped,
        CouldNotDetermine
    }
}
