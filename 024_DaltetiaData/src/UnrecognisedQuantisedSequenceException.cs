using System;

namespace Daltetia.Data
{
  /// <summary>
  /// Throw should <see cref="IQuantisedSequenceProvider.DecrementSequenceKey"/> be given
  /// an invalid sequence key.
  /// </summary>
  [Serializable]
  public sealed class UnrecognisedQuantisedSequenceException : Exception
  {
    /// <summary>
    /// Only the standard exception constructors are provided. The rejected key is not kept on the
    /// exception.
    /// </summary>
    public UnrecognisedQuantisedSequenceException(string message) : base( message )
    {
    }

    public UnrecognisedQuantisedSequenceException()
    {
    }

    public UnrecognisedQuantisedSequenceException(string message , Exception innerException ) : base( message , innerException )
    {
    }
  }
}
