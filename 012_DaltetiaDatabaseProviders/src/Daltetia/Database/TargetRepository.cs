namespace Daltetia.Database
{
    /// <summary>
    /// The kind of database a start-up update step works on.
    /// </summary>
    public enum TargetRepository
    {
        /// <summary>The drive-module preset libraries.</summary>
        DriveDb,
    }
}
