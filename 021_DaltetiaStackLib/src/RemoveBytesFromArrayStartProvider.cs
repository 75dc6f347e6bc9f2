using System;
using System.Linq;

namespace Daltetia.StackLib
{
    internal sealed class RemoveBytesFromArrayStartProvider
    {
        // ***************************************************
        // Removes bytes from the start of the array and returns the remaining length of the array in abyArray
        public void Parse( ref byte[] abyArray, int nBytesToRemove )
        {
            // Copy the data over
            for ( var i = 0; i < abyArray.Length - nBytesToRemove; i++ )
            {
                abyArray[i] = abyArray[i + nBytesToRemove];
            }

            // Resize the array
            Array.Resize( ref abyArray, ( abyArray.Length - nBytesToRemove ) );
        }    
    }
}
