/*
 * Splits a combined message's Data blob into sub-messages with the same wire layout and address
 * merging as ExplodeMultiMessageDecoderProvider, but keeps one MemoryStream and BinaryReader for
 * the life of the instance. Each call rewinds the stream and overwrites it from the start without
 * shortening it. Calls on one instance therefore must not overlap, and the stream keeps the length
 * of the longest blob seen.
 */
using System.Collections.Generic;
using System;
using System.IO;

namespace Daltetia.GarsanixLib
{
    public sealed class ExplodeMultiMessageDecoderProvider2 : MessageDecoderProviderBase, IMultiMessageDecoderProvider
    {
        #region Private fields
        readonly private ReverseEndianProvider _reverseEndian;
        readonly private System.IO.MemoryStream _stream;
        readonly private System.IO.BinaryReader _br;
        /// <summary>
        /// Returned for every null-Data call, so all such callers receive the same list instance.
        /// </summary>
        readonly private List<sMsg> _emptyResult;
        #endregion


        #region Constructors 
        public ExplodeMultiMessageDecoderProvider2()
        {
            _reverseEndian = new ReverseEndianProvider();
            _stream =  new System.IO.MemoryStream();
            _br = new System.IO.BinaryReader(_stream);
            _emptyResult = new List<sMsg>();
        }
        #endregion


        public List<sMsg> Parse(sMsg multiMsg)
        {
            var blob = multiMsg.Data;
            if (blob == null) return this._emptyResult;

            uint dh1 = multiMsg.Source & GarsanixInternalConstants.uDeviceAddressMask;
            uint dh2 = multiMsg.Destination & GarsanixInternalConstants.uDeviceAddressMask;
            var l = new List<sMsg>();
            try
            {
                _stream.Seek(0, System.IO.SeekOrigin.Begin);
                _stream.Write(blob, 0, blob.Length);
                // Rewinds again after the write so that reading starts at the count byte.
                _br.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

                byte subMessageCount = this._br.ReadByte();
                if (subMessageCount == 0)
                {
                    return l;
                }

                for (int i = 0; i < subMessageCount; i++)
                {
                    ushort uSource = _reverseEndian.Parse(_br.ReadUInt16());
                    ushort uDestination = _reverseEndian.Parse(_br.ReadUInt16());
                    uint uMethod = _reverseEndian.Parse(_br.ReadUInt32());

                    var m = new sMsg(0)
                    {
                        Source = uSource,
                        Destination = uDestination,
                        Mindex = GetMindex(uMethod),
                        MethodCode = GetMethodCode(uMethod),
                        DataType = GetDataTypeFromMethod(uMethod)
                    };
                    // The outer message's device-address halves are merged in after the 16-bit
                    // values are stored, giving the same result as the other decoder.
                    m.Destination |= dh2;
                    m.Source |= dh1;

                    // if present (16th bit), it's a layer assignment 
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
                    m.Parameter = _reverseEndian.Parse(_br.ReadInt16());
                    if (m.DataType == DataTypes.Blob)
                    {
                        // Payload length is Parameter for Blob types; a negative value throws and
                        // ends parsing.
                        m.Data = _br.ReadBytes(GetDataLength(m));
                    }
                    l.Add(m);
                }
            }
            catch (EndOfStreamException) { }
            catch (Exception)
            {
            }

            // Holds the sub-messages fully read before any exception; a sub-message cut off in its
            // header is not added.
            return l;
        }
    }
}
