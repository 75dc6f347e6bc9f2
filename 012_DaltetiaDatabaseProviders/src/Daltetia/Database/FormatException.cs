namespace Daltetia.Database
{
    /// <summary>
    /// Thrown when a database file opens but is not in the expected encrypted format. Derives from
    /// <see cref="System.FormatException"/>, so handlers of either type catch it.
    /// </summary>
    public class FormatException : System.FormatException
    {
        public FormatException(string message)
            : base(message)
        {
        }
    }
}
