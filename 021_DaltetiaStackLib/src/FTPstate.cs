namespace Daltetia.StackLib
{
    /// <summary>
    /// Outcome FtpClient posts with each progress report: Sending per chunk, then Finished or Failed.
    /// </summary>
    public enum FTPstate
    {
        Sending,
        Finished,
        Failed
    }
}
