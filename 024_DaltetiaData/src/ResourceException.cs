/*
 * Exception for device or system resource errors, with the three usual constructors: message only,
 * message with an inner exception, and none.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Data
{
  /// <summary>
  /// Represents a device/system resource error
  /// </summary>
  [Serializable]
  [DebuggerDisplay( "{message}" )]
  public sealed class ResourceException : Exception
  {
    public ResourceException( string message ) : base( message )
    {
    }

    public ResourceException( string message , Exception innerException ) : base( message , innerException )
    {
    }

    public ResourceException()
    {
    }
  }
}
