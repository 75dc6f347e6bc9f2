/*
 * Exception type raised for file-reading failures, with the three standard constructors.
 */
using System;

namespace Daltetia.Host.Infrastructure.Exceptions
{
    public class FileReadException:Exception
    {
        public FileReadException() { }
        public FileReadException(string message) : base(message) { }
        public FileReadException(string message,Exception inner) : base(message, inner) { }
    }
}
