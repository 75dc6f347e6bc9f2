/*
 * Static entry points for driving individual bits of a debug output port, with a shared U3
 * instance exposed through U3Instance.
 */
using System.Diagnostics;

namespace Daltetia.GarsanixLib
{
    public sealed class DebugPortAccess
    {
        #region Static fields 
        private static readonly U3 u3;
        #endregion


        #region Static properties 
        public static U3 U3Instance
        {
            get { return u3; }
        }
        #endregion


        #region Static methods 

        public static void InitialiseDebugPort()
        {
        }


        private static void InitialiseLabJack(U3 u3)
        {
        }


        public static void Output(int bit, int state)
        {
        }


        /// <summary>
        /// Conditional("DEBUG") drops calls to this method, and to PortSetBit and PortToggleBit,
        /// from any calling build that does not define DEBUG; PortClearAllBits and Output have no
        /// such attribute, so their calls stay in every build.
        /// </summary>
        [Conditional("DEBUG")]
        public static void PortClearBit(int bit)
        {
        }


        public static void PortClearAllBits()
        {
        }


        [Conditional("DEBUG")]
        public static void PortSetBit(int bit)
        {
        }


        [Conditional("DEBUG")]
        public static void PortToggleBit(int bit)
        {
        }
        #endregion
    }
}
