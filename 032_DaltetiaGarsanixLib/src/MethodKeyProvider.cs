/*
 * Packs and unpacks method keys, which place voice and layer higher than the method word does.
 */
namespace Daltetia.GarsanixLib
{
    public sealed class MethodKeyProvider
    {
        /// <summary>
        /// Fields are added rather than masked: mindex 5, voice 2 and layer 3 give 5 + 65536 +
        /// 1572864 = 1638405, which the extractors turn back into 5, 2 and 3.
        /// </summary>
        public uint MakeMethodKey(ushort mindex, int voice, int layer) => (uint)(mindex + (voice << GarsanixInternalConstants.uKeyShiftVoice) + (layer << GarsanixInternalConstants.uKeyShiftLayer));


        public ushort LayerFromKey(uint methodKey) => (ushort)(GarsanixInternalConstants.uKeyMaskLayer & (methodKey >> GarsanixInternalConstants.uKeyShiftLayer));


        public ushort VoiceFromKey(uint methodKey) => (ushort)(GarsanixInternalConstants.uKeyMaskVoice & (methodKey >> GarsanixInternalConstants.uKeyShiftVoice));


        public ushort MindexFromKey(uint uKey) => (ushort)(GarsanixInternalConstants.uKeyMaskMindex & uKey);
    }
}
