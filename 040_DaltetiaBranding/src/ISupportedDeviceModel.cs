/*
 * Describes a device model by architecture, model name and number, and input and output counts.
 */
namespace Daltetia.Branding
{
    public interface ISupportedDeviceModel
    {
        DeviceArchitecture Architecture { get; }

        int Inputs { get; }

        string ModelName { get; }

        int ModelNumber { get; }

        int Outputs { get; }
    }
}
