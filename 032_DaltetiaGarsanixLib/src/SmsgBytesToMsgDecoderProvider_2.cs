/*
 * Decodes one serialized message the same way as SmsgBytesToMsgDecoderProvider, but reuses one
 * MemoryStream and BinaryReader across calls. Each call overwrites the stream from position 0
 * without shortening it. Reads past the end of a short input can therefore return bytes left by an
 * earlier, longer one instead of failing, and calls on one instance must not overlap.
 */
using System;
using System.IO;

namespace Daltetia.GarsanixLib
{
    public sealed class SmsgBytesToMsgDecoderProvider_2 : MessageDecoderProviderBase, IBytesToMsgDecoderProvider
    {
        #region Private fields
        private readonly ReverseEndianProvider _reverseEndian;
        private readonly System.IO.MemoryStream _stream;
        private readonly System.IO.BinaryReader _br;
        #endregion


        #region Constructors
        public SmsgBytesToMsgDecoderProvider_2()
        {
            _reverseEndian = new ReverseEndianProvider();
            _stream = new System.IO.MemoryStream();
            _br = new System.IO.BinaryReader(_stream);
        }
        #endregion


        public sMsg Parse(byte[] aby)
        {
            var r = new sMsg(0) {Destination = 0 };
            // A null input returns the default message: Reserved code, Null type and empty Data.
            if ( aby == null) return r;
            {
                try
                {
                    _stream.Seek(0, System.IO.SeekOrigin.Begin);
                    _stream.Write(aby, 0, aby.Length);
                    // Rewinds after writing so that decoding starts at the first byte of this
                    // input.
                    _br.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

                    r.Source = _reverseEndian.Parse(_br.ReadUInt32());
                    uint uDestination = _reverseEndian.Parse(_br.ReadUInt32());
                    r.Destination = uDestination;
                    uint uMethod = _reverseEndian.Parse(_br.ReadUInt32());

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

                    r.Parameter = _reverseEndian.Parse(_br.ReadInt16());
                    // For Blob types this reads Parameter bytes; a negative Parameter throws, is
                    // swallowed, and leaves Data as the empty default.
                    r.Data = _br.ReadBytes(GetDataLength(r));
                }
                catch (EndOfStreamException) { }
                catch (Exception) { }
            }
            return r;
        }
    }
}
