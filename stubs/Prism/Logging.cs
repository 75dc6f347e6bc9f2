// Stand-in for Prism 6 (not served by NuGet here): only the members this program calls.
using System;
using System.Globalization;
using System.IO;

namespace Prism.Logging
{
    public enum Category { Debug, Exception, Info, Warn }

    public enum Priority { None, High, Medium, Low }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>Writes each entry as one line to a TextWriter (Console.Out by default).</summary>
    public class TextLogger : ILoggerFacade, IDisposable
    {
        readonly TextWriter _writer;

        public TextLogger() : this(Console.Out) { }

        public TextLogger(TextWriter writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public void Log(string message, Category category, Priority priority)
        {
            _writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}. Priority: {2}. Timestamp:{3:u}.",
                category.ToString().ToUpperInvariant(), message, priority, DateTime.Now));
        }

        public void Dispose()
        {
            if (_writer != Console.Out) _writer.Dispose();
        }
    }
}
