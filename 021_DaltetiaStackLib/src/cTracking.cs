/*
 * Keeps track of sent messages that still await a reply. AddTrack records each message under a key
 * built from its destination and its method key, and Received removes the entry whose source and
 * method key match. Multi-method messages are split into sub-messages first, and each one is
 * tracked on its own. Remaining gives the count still open, and DumpRemaining writes each open key
 * to debug output.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Daltetia.GarsanixLib;
using Daltetia.PodConst;

namespace Daltetia.StackLib
{    
    public sealed class cTracking
    {
        readonly IMultiMessageDecoderProvider _messageDecoderParser;

        readonly MethodKeyProvider _methodKey;

        readonly Dictionary<ulong, sMsg> _tracks = new Dictionary<ulong, sMsg>();
        internal cTracking()
        {
            _messageDecoderParser = new ExplodeMultiMessageDecoderProvider2();
            _methodKey = new MethodKeyProvider();
        }

        internal void RemoveAll()
        {
            _tracks.Clear();
        }
        
        /// <summary>
        /// The object key fills the high 32 bits and the method key the low bits. Example: object
        /// 0x12 with method key 0x345 gives 0x0000001200000345.
        /// </summary>
        private ulong MakeTrackHashKey(sMsg msg, uint objectKey)
        {
            var methodKey = _methodKey.MakeMethodKey(msg.Mindex, msg.Voice, msg.Layer);
            ulong key = methodKey;
            key |= (ulong)objectKey << 32;
            return key;
        }

        /// <summary>
        /// Reverses the key layout for debug output, decoding the low half back into Mindex, Voice
        /// and Layer.
        /// </summary>
        private string CrackTrackingKeyAsString(ulong key)
        {
            uint highPart = (uint)(key >> 32);
            uint lowPart = (uint)(key & 0xFFFFFFFF);

            string crackedString =
                $"0x{key:X} (Dest=0x{highPart:X}, Mindex={_methodKey.MindexFromKey(lowPart)}, Voice={_methodKey.VoiceFromKey(lowPart)}, Layer={_methodKey.LayerFromKey(lowPart)})";

            return crackedString;
        }


        internal void AddTrack(sMsg msg)
        {
            if (msg.MethodCode == eMethodCodes.eMultiMethodCode)
            {
                var msgs = _messageDecoderParser.Parse(msg);
                foreach (var m in msgs)
                {
                    var trcKey = MakeTrackHashKey(m, m.Destination);
                    // A duplicate key is ignored, so the first message tracked under it is kept.
                    if (!_tracks.ContainsKey(trcKey))
                    {
                        _tracks.Add(trcKey, m);
                    }
                }
            }
            else
            {
                var trcKey = MakeTrackHashKey(msg, msg.Destination);
                if (!_tracks.ContainsKey(trcKey))
                {
	                    _tracks.Add(trcKey, msg);
                }
            }
        }
        
        internal void Received(sMsg msg)
        {
            if (msg.MethodCode == eMethodCodes.eMultiMethodCode)
            {
                var msgs = _messageDecoderParser.Parse(msg);
                foreach (var m in msgs)
                {
                    var trcKey = MakeTrackHashKey(m, m.Source);
                    // A reply that matches no tracked key leaves the table unchanged.
                    if (_tracks.ContainsKey(trcKey))
                    {
                        _tracks.Remove(trcKey);
                    }
                }
            }
            else
            {
                var trcKey = MakeTrackHashKey(msg, msg.Source);
                if (_tracks.ContainsKey(trcKey))
                {
                    _tracks.Remove(trcKey);
                }
            }
        }

        internal int Remaining => _tracks.Count;

        internal void DumpRemaining()
        {
            foreach (var line in _tracks.Select(entry => CrackTrackingKeyAsString(entry.Key)))
            {
                Debug.WriteLine(line);
            }
        }
    }
}
