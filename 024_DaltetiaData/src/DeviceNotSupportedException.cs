using System;

namespace Daltetia.Data
{
  /// <summary>
  /// Thrown should a device model be offered to <see cref="Daltetia.Drivers.DriverFactory.Create"/>
  /// that has no corresponding driver
  /// </summary>
  [Serializable]
  public sealed class DeviceNotSupportedException : Exception
  {
    /// <summary>
    /// These are the usual three exception constructors. None adds data beyond the message and
    /// inner exception.
    /// </summary>
    public DeviceNotSupportedException( string message ) : base( message )
    {
    }

    public DeviceNotSupportedException( string message , Exception innerException ) : base( message , innerException )
    {
    }

    public DeviceNotSupportedException()
    {
    }
  }
}
