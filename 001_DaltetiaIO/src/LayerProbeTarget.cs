/*
 * Immutable triple of object number, method number and method data type. It implements
 * ILayerMemberInfo and serves as a target passed to IDeviceLayerProbeable.CreateProbe.
 */
namespace Daltetia.IO
{
    public sealed class LayerProbeTarget : Daltetia.Data.ILayerMemberInfo
    {
        public LayerProbeTarget(uint objectNumber, uint methodNumber, uint methodDataType)
        {
            ObjectNumber = objectNumber;
            MethodNumber = methodNumber;
            MethodDataType = methodDataType;
        }

        public uint ObjectNumber { get; }

        public uint MethodNumber { get; }

        public uint MethodDataType { get; }
    }
}
