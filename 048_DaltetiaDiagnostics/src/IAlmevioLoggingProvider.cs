namespace Daltetia.Diagnostics
{
    using log4net.Appender;

    /// <summary>
    /// The logging provider as a log4net appender: the Host adds it to the root logger and sets
    /// its level filters (Bootstrapper, ShellView).
    /// </summary>
    public interface IAlmevioLoggingProvider : ILoggingProvider, IAppender
    {
    }
}
