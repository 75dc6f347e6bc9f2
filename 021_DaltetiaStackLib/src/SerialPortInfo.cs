using System;

namespace Daltetia.StackLib
{
    /// <summary>
    /// Sort key is the number after "COM", so COM10 sorts after COM2.
    /// </summary>
    public struct SerialPortInfo : IComparable    // Necessary to sort in ascending order by COM port number
    {
        public readonly string PortName;
        public readonly string FriendlyName;

        public SerialPortInfo( string portName, string friendlyName )
        {
            PortName = portName;
            FriendlyName = friendlyName;
        }

        // ***************************************************
        // Sort by inherent COM port name yields results that match those in Device Manager
        public int CompareTo( object obj )
        {
            // Throws if the name has no number after "COM"; the other name is cut at this name's
            // offset.
            var left = int.Parse(this.PortName.Substring( this.PortName.IndexOf( "COM" ) + 3 ));
            var right = int.Parse(((SerialPortInfo)obj).PortName.Substring( this.PortName.IndexOf( "COM" ) + 3 ));
            return left.CompareTo( right );
        }

        // ***************************************************
        public override string ToString()
        {
            return this.PortName + " - " + this.FriendlyName;
        }
    }
}
