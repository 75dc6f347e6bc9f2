/*
 * Splits the Data blob of one combined message into separate sMsg objects. The blob starts with a
 * one-byte count. Each sub-message then has a 16-bit source, a 16-bit destination, a 32-bit method
 * word and a 16-bit parameter, all big-endian, followed by Parameter bytes of payload when its
 * type is Blob. Each sub-message's 16-bit source and destination are combined with the
 * device-address half of the outer message's source and destination, and the base-class helpers
 * unpack the method word.
 */
using System.Collections.Generic;
using System;
using System.IO;

namespace Daltetia.GarsanixLib
{
    public sealed class ExplodeMultiMessageDecoderProvider : MessageDecoderProviderBase, IMultiMessageDecoderProvider
    {
        private readonly ReverseEndianProvider _reverseEndian;


        public ExplodeMultiMessageDecoderProvider()
        {
            _reverseEndian = new ReverseEndianProvider();
        }


        public List<sMsg> Parse(sMsg multiMsg)
        {
            // Only the upper 16 bits are kept: an outer source of 0x00050001 gives 0x00050000, so
            // a sub-message source of 0x0003 becomes 0x00050003.
            uint dh1 = multiMsg.Source & GarsanixInternalConstants.uDeviceAddressMask;
            uint dh2 = multiMsg.Destination & GarsanixInternalConstants.uDeviceAddressMask;
            var l = new List<sMsg>();
            using (Stream s = new MemoryStream())
            {
                using (BinaryReader br = new(s))
                {
                    using (BinaryWriter bw = new(s))
                    {
                        try
                        {
                            if (multiMsg.Data != null)
                            {
                                bw.Write(multiMsg.Data);
                                s.Seek(0, SeekOrigin.Begin);

                                byte subMessageCount = br.ReadByte();
                                if (subMessageCount == 0)
                                {
                                    return l;
                                }
                                else
                                {
                                    for (int i = 0; i < subMessageCount; i++)
                                    {
                                        var m = new sMsg(0);
                                        m.Source = this._reverseEndian.Parse(br.ReadUInt16()) | dh1;
                                        m.Destination = this._reverseEndian.Parse(br.ReadUInt16()) | dh2;
                                        // BinaryReader reads little-endian, so each value is
                                        // byte-swapped to recover the big-endian wire value.
                                        uint uMethod = this._reverseEndian.Parse(br.ReadUInt32());

                                        m.Mindex = GetMindex(uMethod);
                                        m.MethodCode = GetMethodCode(uMethod);
                                        m.DataType = GetDataTypeFromMethod(uMethod);
                                        // if present, it's a layer assignment 
                                        if ((uMethod & GarsanixInternalConstants.uLayerPresentMask) != 0)
                                        {
                                            m.Layer = GetLayer(uMethod);
                                            m.Voice = 0;
                                        }
                                        else
                                        {
                                            m.Voice = GetVoice(uMethod);
                                            m.Layer = 0;
                                        }

                                        m.Parameter = _reverseEndian.Parse(br.ReadInt16());
                                        if (m.DataType == DataTypes.Blob)
                                        {
                                            // GetDataLength returns Parameter for Blob types. A
                                            // payload shorter than that is read as a shorter array
                                            // without error, while a negative Parameter throws and
                                            // is swallowed below.
                                            m.Data = br.ReadBytes(GetDataLength(m));
                                        }
                                        // A sub-message is added only after all its header fields
                                        // are read, so one cut off inside its header is dropped.
                                        l.Add(m);
                                    }
                                }
                            }
                        }
                        catch (EndOfStreamException) { }
                        catch (Exception) {}
                        finally
                        {
                            bw.Flush();
                        }
                    }
                }
            }
            // Any failure ends parsing without an error; the list holds the sub-messages completed
            // before it, and a null Data or a zero count gives an empty list.
            return l;
        }
    }
}
