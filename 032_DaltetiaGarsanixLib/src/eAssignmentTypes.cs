namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Assignment type in bits 14 and up of a protocol type; values below 3 are valid
    /// (DeviceHandleProvider.ValidProtocolType).
    /// </summary>
    public enum eAssignmentTypes
    {
    }
}
