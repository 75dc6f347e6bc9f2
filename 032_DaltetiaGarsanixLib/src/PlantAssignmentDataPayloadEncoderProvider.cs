/*
 * Builds a 12-byte payload from an object number, a method word, a period and flags, each written
 * big-endian in that order.
 */
using System.IO;

namespace Daltetia.GarsanixLib
{
    public sealed class PlantAssignmentDataPayloadEncoderProvider
    {
        #region Private fields 
        readonly private ReverseEndianProvider _reverseEndian;
        readonly private MessageEncodingProvider _encoder;
        #endregion


        #region Constructors
        public PlantAssignmentDataPayloadEncoderProvider()
        {
            _reverseEndian = new ReverseEndianProvider();
            _encoder = new MessageEncodingProvider();
        }
        #endregion


        public byte[] Create(uint objectNum, uint method, ushort period, ushort flags, DataTypes uDataType)
        {
            byte[] aby;
            using (Stream s = new MemoryStream())
            {
                using (BinaryReader br = new(s))
                {
                    using (BinaryWriter bw = new(s))
                    {
                        // Apply the rest of the methodkey to get the same mindex and voice as 
                        // determined from "BlobFromIndex()"
                        method |= _encoder.GetDataTypeShifted(uDataType);
                        // Data type and Set code are ORed over the upper bits of method, so any
                        // bits already set there are kept, not replaced.
                        method |= _encoder.GetMethodCodeShifted(eMethodCodes.Set);

                        // The writes are 4 + 4 + 2 + 2 bytes, so the result is always 12 bytes
                        // long.
                        bw.Write(_reverseEndian.Parse(objectNum));
                        bw.Write(_reverseEndian.Parse(method));
                        bw.Write(_reverseEndian.Parse(period));
                        bw.Write(_reverseEndian.Parse(flags));
                        s.Seek(0, SeekOrigin.Begin);
                        // The stream holds exactly what was written, so reading its whole length
                        // returns the full payload.
                        aby = br.ReadBytes((int)s.Length);
                        bw.Flush();
                    }
                }
            }
            return aby;
        }
    }
}
