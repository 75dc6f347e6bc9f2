/*
 * Turns a byte buffer into coefficients by reading each group of 4 bytes as a float. Trailing
 * bytes beyond a multiple of 4 are dropped, so 10 bytes give 2 values.
 */
using System;

namespace Daltetia.Graphing.Services {
  public sealed class ByteArrayToFirCoefficientsConverter {
    public double[] Parse( byte[] buffer ) {
      if ( buffer == null )
        throw new ArgumentNullException();
      if ( buffer.Length == 0 )
        throw new ArgumentException();
      var count = buffer.Length / 4;
      var retval = new double[count];
      for ( var i = 0; i < count; i++ ) {
        var bytes = new byte[4];
        for ( var j = 0; j < bytes.Length; j++ ) {
          bytes[j] = buffer[i * 4 + j];
        }
        // Reversing each group before BitConverter reads it in the opposite byte order to the
        // host's, which means big-endian on a little-endian machine.
        Array.Reverse( bytes );
        var @float = BitConverter.ToSingle( bytes, 0 );
        retval[i] = @float;
      }
      
      return retval;
    }
  }
}
