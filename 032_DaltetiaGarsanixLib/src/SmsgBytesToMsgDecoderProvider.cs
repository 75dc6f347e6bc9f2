/*
 * Decodes one serialized message, in the layout MsgToBytesProvider writes, into an sMsg: a 32-bit
 * source, destination and method word and a 16-bit parameter, all big-endian, then Parameter
 * payload bytes for Blob types.
 */
using System.IO;
using System;

namespace Daltetia.GarsanixLib
{
    internal sealed class SmsgBytesToMsgDecoderProvider : MessageDecoderProviderBase, IBytesToMsgDecoderProvider
    {
        readonly private ReverseEndianProvider _reverseEndian;

        public SmsgBytesToMsgDecoderProvider()
        {
            _reverseEndian = new ReverseEndianProvider();
        }

        public sMsg Parse(byte[] aby)
        {
            // Starts from the sMsg(0) defaults (Reserved code, Null type, empty Data), which a
            // null input returns unchanged.
            var r = new sMsg(0){Destination = 0};
            using (Stream s = new MemoryStream())
            {
                using (BinaryReader br = new(s))
                {
                    using (BinaryWriter bw = new(s))
                    {
                        try
                        {
                            if (aby != null)
                            {
                                bw.Write(aby);
                                s.Seek(0, SeekOrigin.Begin);
                                // Failures are swallowed and fields read up to that point are
                                // kept; a 10-byte input gives Source and Destination, then fails
                                // on the method word.
                                r.Source = _reverseEndian.Parse(br.ReadUInt32());
                                uint uDestination = _reverseEndian.Parse(br.ReadUInt32());
                                r.Destination = uDestination;
                                uint uMethod = _reverseEndian.Parse(br.ReadUInt32());

                                // Mindex, code and type come from the base-class helpers applied
                                // to the byte-swapped method word.
                                r.Mindex = GetMindex(uMethod);
                                r.MethodCode = GetMethodCode(uMethod);
                                r.DataType = GetDataTypeFromMethod(uMethod);
                                // if present, it's a layer assignment 
                                if ((uMethod & GarsanixInternalConstants.uLayerPresentMask) != 0)
                                {
                                    r.Layer = GetLayer(uMethod);
                                    r.Voice = 0;
                                }
                                else
                                {
                                    r.Voice = GetVoice(uMethod);
                                    r.Layer = 0;
                                }

                                r.Parameter = this._reverseEndian.Parse(br.ReadInt16());
                                // Non-Blob types read zero bytes, so Data becomes an empty array;
                                // a short payload gives a shorter array.
                                r.Data = br.ReadBytes(GetDataLength(r));
                            }
                        }
                        catch (EndOfStreamException) { }
                        catch (Exception) { }
                        finally
                        {
                            bw.Flush();
                        }
                    }
                }
            }
            return r;
        }
    }
}
