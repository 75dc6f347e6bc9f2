/*
 * Device layout description filled in by sDeviceInfoFactory: counts, first object numbers and
 * spacing of inputs, outputs, intermediates and presets, plus protocol and device type.
 */
namespace Daltetia.GarsanixLib
{
    public struct sDeviceInfo
    {
        public const int NGIN_OBJ_LAYOUT = 1;
        public const int OBJ_LAYOUT_MASK = 0x0C00;
        public const int OBJ_LAYOUT_SHIFT = 10;
        public ushort DeviceType;
        public ushort FirstDevicePresetObject;
        public ushort FirstInObject;
        public ushort FirstIntermediateObject;
        public ushort FirstModulePresetObject;
        public ushort FirstOutObject;
        public byte HasModules;
        public byte InObjectDelta;
        public ushort InputPresetOffset;
        public byte IntermediateObjectDelta;
        public ushort MinPodWareVersion;
        public byte NumDevicePresets;
        public byte NumIns;
        public byte NumIntermediates;
        public byte NumModulePresets;
        public byte NumOuts;
        public byte OutObjectDelta;

        public bool IsNgin { get => HasModules != 0; }
        public ushort ProtocolType { get; internal set; }


        internal void SetProperties()
        {
            // Bits 10-11 of ProtocolType select the layout; 0x0400 gives 1, so InputPresetOffset
            // becomes 17, and any other layout leaves it unchanged.
            if ((ProtocolType & OBJ_LAYOUT_MASK) >> OBJ_LAYOUT_SHIFT == NGIN_OBJ_LAYOUT)
            {
                this.InputPresetOffset = 17;
            }
        }
    }
}
