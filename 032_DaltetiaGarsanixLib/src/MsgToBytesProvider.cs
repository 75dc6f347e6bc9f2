/*
 * Serializes an sMsg into wire bytes: a 32-bit source, destination and method word and a 16-bit
 * parameter, all big-endian, then the raw Data bytes. The method word comes from
 * MessageEncodingProvider.GetFullMethod, which packs mindex, voice or layer, method code and data
 * type.
 */
using System;
using System.IO;
using Daltetia.GarsanixLib.Properties;

namespace Daltetia.GarsanixLib
{
    public sealed class MsgToBytesProvider
    {
        readonly private ReverseEndianProvider _reverseEndian;
        readonly private MessageEncodingProvider _encoder;


        public MsgToBytesProvider()
        {
            _reverseEndian = new ReverseEndianProvider();
            _encoder = new MessageEncodingProvider();
        }


        public byte[] Parse(sMsg msg)
        {
            byte[] aby;
            using (Stream s = new MemoryStream())
            {
                using (BinaryReader br = new(s))
                {
                    using (BinaryWriter bw = new(s))
                    {
                       // Throws with resource text for a Set of a Blob to object number 1 with
                       // mindex 9 or 20 when the payload is under 12 bytes (by Parameter or by
                       // length) or starts with byte 0 or 10.
                       if (  // Destination object number == DOM_ObjectNumber
                            ( msg.Destination & 65535) == 1 && 
                            msg.DataType == DataTypes.Blob && 
                            msg.MethodCode == eMethodCodes.Set && 
                            ( msg.Parameter < 12 || msg.Data.Length < 12 || msg.Data[ 0] == 0 || msg.Data[ 0] == 10))
                        {
                            if ( msg.Mindex == 9 || msg.Mindex == 20)
                            {
                                throw new Exception(Properties.Resources.String2);
                            }
                        }

                        uint uMethod = this._encoder.GetFullMethod(msg);
                        bw.Write(this._reverseEndian.Parse(msg.Source));
                        bw.Write(this._reverseEndian.Parse(msg.Destination));
                        bw.Write(this._reverseEndian.Parse(uMethod));
                        bw.Write(this._reverseEndian.Parse(msg.Parameter));
                        // Data length is not compared with Parameter here, and a null Data writes
                        // only the 14-byte header.
                        if (msg.Data != null)
                        {
                            if (msg.Data.Length > GarsanixConstants.nMaxBlobSize)
                            {
                            }
                            bw.Write(msg.Data);
                        }
                        s.Seek(0, SeekOrigin.Begin);
                        // Reads back at most nMaxMessageSize bytes, so anything past 32014 bytes
                        // is dropped.
                        aby = br.ReadBytes(GarsanixConstants.nMaxMessageSize);
                        bw.Flush();
                    }
                }
            }
            return aby;
        }
    }
}
